using System;

namespace VelreTix.Annotations
{
    /// <summary>
    /// Can be appplied to symbols of types, fields and methods, to inform the ReSharper
    /// that an element is used implicitly, e.g. can be accessed or be assigned via reflection.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default set of implicit use flags: Access, Assign and InstantiatedWithFixedConstructorSignature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Only mark a symbol as accessed implicitly.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Only mark a symbol as assigned (with a value) implicitly.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Only mark a type as instantiated implicitly using its constructor with fixed parameters set.
        /// A constructor with fixed parameters is a constructor with special types of parameters only: e.g., Action or delegate.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Only mark a type as instantiated implicitly (with any parameters in constructor).
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered to be used implicitly when marking
    /// some symbol with [MeansImplicitUse].
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// A symbol is regarded as used implicitly if type (class, struct, etc.) marked with attribute [UsedImplicitly] or with [MeansImplicitUseAttribute] targeted on type.
        /// </summary>
        Default = 1,

        /// <summary>
        /// Specify that the target symbol is implicitly used if it has attribute [UsedImplicitly] or has marked [MeansImplicitUse].
        /// For marking assembly with [assembly: ImplicitUsage].
        /// </summary>
        Itself = Default,

        /// <summary>
        /// Treat member of some type as used implicitly members. 
        /// </summary>
        Members = 2,

        /// <summary>
        /// Treat some type, all members and all nested types as implicitly used.
        /// </summary>
        WithMembers = Itself | Members
    }
}
