// Stand-in for ReactiveUI.Fody.Helpers: the [Reactive] marker that the ReactiveUI.Fody weaver
// stand-in (stubs/ReactiveUI.Fody) looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
