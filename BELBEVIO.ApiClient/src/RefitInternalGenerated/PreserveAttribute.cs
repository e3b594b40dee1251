namespace BELBEVIO.ApiClient.RefitInternalGenerated
{
    /// <summary>
    /// The linker matches this attribute by its name, so declaring it internally lets Preserve work
    /// without a platform reference.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | 
	    global::System.AttributeTargets.Struct | 
	    global::System.AttributeTargets.Enum | 
	    global::System.AttributeTargets.Constructor | 
	    global::System.AttributeTargets.Method | 
	    global::System.AttributeTargets.Property | 
	    global::System.AttributeTargets.Field |
    	global::System.AttributeTargets.Event |
    	global::System.AttributeTargets.Interface |
    	global::System.AttributeTargets.Delegate, AllowMultiple = false)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
	    // Summary:
	    //     Flag to preserve all elements in a type.
	    public bool AllMembers;
	    //
	    // Summary:
	    //     Flag to preserve and enable code generation for a type with the default constructor.
	    public bool Conditional;
    }
}
