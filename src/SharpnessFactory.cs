using System;
using System.Collections;
using System.Reflection;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Factory for creating sharpness criterion.
    /// </summary>
    public class SharpnessFactory
    {
        /// <summary>
        /// The constructor is private because all members are static.
        /// </summary>
        private SharpnessFactory()
        {  //deliberately left empty
        }

        /// <summary>
        /// Creates SharpnessCalculator by searching in Assembly that contains BaseSharpness
        /// </summary>
        /// <param name="className">Name of the criterion e.g. "GradientSharpness"</param>
        /// <returns>the ISharpness implementation instance</returns>
        public static ISharpness Create(string className)
        {
            Assembly currentAssembly = Assembly.GetAssembly(typeof(BaseSharpness));
            // For example, "GradientSharpness" becomes the namespace of BaseSharpness followed by
            // ".GradientSharpness".
            string fullClassName = typeof(BaseSharpness).Namespace + "." + className;
            return Create(fullClassName, currentAssembly);
        }

        /// <summary>
        /// Creates a SharpnessCalculator
        /// </summary>
        /// <param name="fullClassName">Fully qualified name of the criterion e.g. "RENDARIO.Applications.AIA.AutoFocus.Sharpness.GradientSharpness"</param>
        /// <param name="assembly">Assembly that contained the criterion</param>
        /// <returns>the ISharpness implementation instance</returns>
        public static ISharpness Create(string fullClassName, Assembly assembly)
        {
            ISharpness sharpness;
            // CreateInstance returns null when the type is not found, and needs a public
            // parameterless constructor. A type that is not ISharpness fails in the cast with
            // InvalidCastException.
            object obj = assembly.CreateInstance(fullClassName);
            if (obj != null)
            {
                sharpness = (ISharpness)obj;
            }
            else
            {
                throw new NotSupportedException(string.Format("The requested object {0} is not supported by assembly {1} or of the wrong type.", fullClassName, assembly.FullName));
            }

            return sharpness;
        }

        /// <summary>
        /// Creates a SharpnessCalculator
        /// </summary>
        /// <param name="fullClassName">Fully qualified name of the criterion e.g. "RENDARIO.Applications.AIA.AutoFocus.Sharpness.GradientSharpness"</param>
        /// <param name="assemblyName">Fully qualified name of the assembly that contains the criterion e.g. "T:\SharpnessCriterionTest.dll"</param>
        /// <returns>the ISharpness implementation instance</returns>
        public static ISharpness Create(string fullClassName, string assemblyName)
        {
            Assembly assembly = GetAssembly(assemblyName);
            return Create(fullClassName, assembly);
        }

        /// <summary>
        /// Create SharpnessCalculator based on the gde.xml file for user Admin Info:Sharpness
        /// </summary>
        /// <param name="sharpnessTechnique">Loaded from the gde.xml file for the user Admin Info:Sharpness</param>
        /// <returns>the ISharpness implementation instance</returns>
        public static ISharpness Create(SharpnessParameter sharpnessTechnique)
        {
            // Unlike BaseAutoFocus.SetSharpness, this overload has no fallback for an empty
            // assembly name or namespace.
            Assembly assembly = GetAssembly(sharpnessTechnique.AssemblyName);
            string fullClassName = sharpnessTechnique.Namespace + "." + sharpnessTechnique.ClassName; 
            return Create(fullClassName, assembly);
        }

        /// <summary>
        /// Retrieves a list of available ISharpness implmentations
        /// </summary>
        /// <returns>Types of available implmentations of ISharpness</returns>
        public static Type[] GetSharpnesses()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(BaseSharpness));
            return GetSharpnesses(assembly);
        }

        /// <summary>
        /// Retrieves a list of ISharpness implmentations in given Assembly
        /// </summary>
        /// <returns>Types of ISharpness implmentation in the given Assembly</returns>
        public static Type[] GetSharpnesses(Assembly assembly)
        {
            Type[] classes = assembly.GetTypes();
            ArrayList array = new ArrayList();
            foreach (Type classType in classes)
            {
                // Only concrete types implementing ISharpness are kept; the interface itself and
                // abstract bases such as BaseSharpness are skipped.
                if (typeof(ISharpness).IsAssignableFrom(classType) && (classType != typeof(ISharpness)) && !classType.IsAbstract)
                {
                    array.Add(classType);
                }
            }
            return (Type[])array.ToArray(typeof(Type));
        }

        /// <summary>
        /// Retrieves a list of ISharpness implmentations in given assembly name
        /// </summary>
        /// <param name="assemblyName">Fully qualified name of the assembly e.g. "RENDARIO.Applications.AIA.AutoFocus"</param>
        /// <returns>Types of ISharpness implmentation in the given Assembly</returns>
        public static Type[] GetSharpnesses(string assemblyName)
        {
            Assembly assembly = GetAssembly(assemblyName);
            return GetSharpnesses(assembly);
        }

        private static Assembly GetAssembly(string assemblyName)
        {
            Assembly assembly = null;

            //find if an assembly with assemblyName is already loaded
            foreach (Assembly assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName assembName = assemb.GetName();

                // This matches on the simple name with case-sensitive equality and takes the first
                // loaded match.
                if (assembName.Name == assemblyName)
                {
                    assembly = assemb;
                    break;
                }
            }

            //assembly was not loaded => find the dll and loadfile    
            if (assembly == null)
            {
                try
                {
                    // The file looked for is "<base directory>\<assemblyName>.dll". Any load
                    // failure surfaces as NotSupportedException.
                    string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + assemblyName + ".dll";
                    assembly = Assembly.LoadFile(fileName);
                }
                catch (Exception exp)
                {
                    throw new NotSupportedException("The specified assembly could not be found", exp);
                }
            }

            return assembly;
        }
    }
}
