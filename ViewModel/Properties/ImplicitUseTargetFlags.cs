using System;

namespace ViewModel.Properties
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// 
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default behavior of ImplicitUseAttribute
        /// (<see cref="UsedImplicitlyAttribute"/> gives the same result).
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Mark as used itself.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Mark type's members as used.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Mark as used members for type and type itself.
        /// </summary>
        WithMembers = 3
    }
}
