/*
 * Carries build, description and release-name strings, set to fixed values by the constructor and
 * marked for both binary and data-contract serialization.
 */
namespace CalvaRa.Info 
{
    [System.Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class Information
    {
        /// <summary>
        /// Explicit Name values pin each serialized member name, so renaming a field does not
        /// change the contract.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = ("Build"))]
        public string Build;
        [System.Runtime.Serialization.DataMemberAttribute(Name = ("Discription"))]
        public string Discription;
        [System.Runtime.Serialization.DataMemberAttribute(Name = ("ReleaseName"))]
        public string ReleaseName;

        /// <summary>
        /// NoInlining keeps the JIT from inlining this constructor into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Information()
        {
            Build = "94";
            Discription = (
                @"Thank you for using CalvaRa. If you have any comments please email them to feedback@mail.example");
            ReleaseName = "Brandi";
        }
    }
}
