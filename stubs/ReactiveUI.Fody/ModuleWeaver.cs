// Stand-in for the ReactiveUI.Fody weaver: rewrites the setter of each [Reactive] auto-property
// into this.RaiseAndSetIfChanged(ref <backing field>, value, "Name").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var reactiveUi = ModuleDefinition.AssemblyReferences.FirstOrDefault(a => a.Name == "ReactiveUI");
        if (reactiveUi == null)
            return;
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        var raiseAndSet = extensions.Methods.Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4);

        foreach (var type in ModuleDefinition.GetTypes())
        {
            // Only [Reactive] auto-properties are rewritten in this stub; the ReactiveUI.Fody
            // weaver also rewrites [ObservableAsProperty] properties, which this stub leaves as
            // they are.
            foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
            {
                var setter = property.SetMethod;
                var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (setter == null || field == null)
                    throw new WeavingException($"[Reactive] needs an auto-property with a setter: {type.FullName}.{property.Name}");

                var method = new GenericInstanceMethod(ModuleDefinition.ImportReference(raiseAndSet));
                method.GenericArguments.Add(ModuleDefinition.ImportReference(type));
                method.GenericArguments.Add(property.PropertyType);
                var fieldRef = type.HasGenericParameters
                    ? new FieldReference(field.Name, field.FieldType, MakeGeneric(type))
                    : (FieldReference)field;

                setter.Body.Instructions.Clear();
                var il = setter.Body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, fieldRef);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, method);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
            }
        }
    }

    static TypeReference MakeGeneric(TypeDefinition type)
    {
        var instance = new GenericInstanceType(type);
        foreach (var parameter in type.GenericParameters)
            instance.GenericArguments.Add(parameter);
        return instance;
    }

    public override bool ShouldCleanReference => false;
}
