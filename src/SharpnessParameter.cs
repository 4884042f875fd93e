using System;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Sharpness parameter loaded from the gde.xml file for the user Admin Info:Sharpness
    /// </summary>
    [Serializable]
    public class SharpnessParameter
    {
        /// <summary>
        /// Empty defaults make BaseAutoFocus.SetSharpness fall back to the assembly and namespace
        /// of BaseSharpness.
        /// </summary>
        private string _className = string.Empty;
        private string _namespace = string.Empty;
        private string _assemblyName = string.Empty;
        
        public SharpnessParameter()
        {
        }

        public SharpnessParameter(string className, string nameSpace, string assemblyName)
        {
            ClassName = className;
            Namespace = nameSpace;
            AssemblyName = assemblyName;
        }

        /// <summary>
        /// ClassName of the Sharpness
        /// </summary>
        public string ClassName { get { return _className; } set { _className = value; } }

        /// <summary>
        /// Namespace of the Sharpness
        /// </summary>
        public string Namespace { get { return _namespace; } set { _namespace = value; } }

        /// <summary>
        /// AssemblyName the Sharpness is located
        /// </summary>
        public string AssemblyName { get { return _assemblyName; } set { _assemblyName = value; } }
    }    
}
