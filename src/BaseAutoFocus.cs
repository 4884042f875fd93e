using System;
using Rendario.Imaging;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Base implementation of IAutoFocus
    /// </summary>
    public abstract class BaseAutoFocus : IAutoFocus
    {
        private ISharpness _sharpness;
        private RIPL _ripl;
        private AutoFocusResult _finalResult;

        /// <summary>
        /// Keep the AutoFocus running until found AF WD or abort.
        /// </summary>
        /// <returns></returns>
        public abstract bool AutoFocus();

        /// <summary>
        /// Is AutoFocus running.
        /// </summary>
        public abstract bool IsRunning { get; }

        /// <summary>
        /// Stop AutoFocus.
        /// </summary>
        public abstract void Abort();

        /// <summary>
        /// Constructs a BaseAutoFocus for implementing IAutoFocus
        /// </summary>
        /// <param name="sharpnessCriterion">Sharpness criterion</param>
        protected BaseAutoFocus(ISharpness sharpnessCriterion)
        {
            _sharpness = sharpnessCriterion;
        }

        /// <summary>
        /// Event triggers whenever a new image is available.
        /// </summary>
        public event ImageUpdateEventHandler ImageUpdate;

        /// <summary>
        /// Sharpness.
        /// </summary>
        public ISharpness Sharpness
        {
            get { return _sharpness; }
            set { _sharpness = value; }
        }

        /// <summary>
        /// Result of AF search.
        /// </summary>
        public AutoFocusResult Result
        {
            get { return _finalResult; }
        }

        /// <summary>
        /// RIPL.
        /// </summary>
        protected RIPL Ripl
        {
            // The RIPL is created on first access, one per instance.
            get { return _ripl == null ? _ripl = new RIPL() : _ripl; } 
        }

        /// <summary>
        /// Sets AF search result.
        /// </summary>
        /// <param name="finalResult">AF search result.</param>
        protected void SetResult(AutoFocusResult finalResult)
        {
            // Result stays null until a subclass calls this.
            _finalResult = finalResult;        
        }

        /// <summary>
        /// Calls all event notification routing whenever an image has been realized.
        /// Usefull if you pass this on in a thread
        /// </summary>
        /// <param name="workingDistance">WD of the image</param>
        /// <param name="sharpness">Sharpness of the image</param>
        /// <param name="image">The image itself</param>
        protected void OnImageUpdate(double workingDistance, double sharpness, RawImage image)
        {
            // When no handler is attached, nothing is raised and no event args are built.
            if (ImageUpdate != null)
            {
                ImageUpdate(this, new ImageUpdateEventArgs(workingDistance, sharpness, image));
            }
        }

        /// <summary>
        /// Set the Sharpness Criterion by specifying the Sharpness Parameter
        /// </summary>
        /// <param name="sharpInfo">Loaded from the gde.xml file for the user Admin Info:Sharpness</param>
        public void SetSharpness(SharpnessParameter sharpInfo)
        {
            //if assemblyName is not specified, use the current assemblyName
            if (String.IsNullOrEmpty(sharpInfo.AssemblyName))
            {
                //if Namespace is not specified, use the current Namespace
                if (String.IsNullOrEmpty(sharpInfo.Namespace))
                {
                    // With neither assembly nor namespace given, the factory prefixes the
                    // namespace of BaseSharpness and searches its assembly.
                    Sharpness = SharpnessFactory.Create(sharpInfo.ClassName);                                 
                }
                else
                {
                    // With a namespace but no assembly, the class is looked up in the assembly
                    // that holds BaseSharpness.
                    System.Reflection.Assembly currentAssembly = typeof(BaseSharpness).Assembly;
                    string fullClassName = sharpInfo.Namespace + "." + sharpInfo.ClassName;
                    Sharpness = SharpnessFactory.Create(fullClassName, currentAssembly);                               
                }          
            }
            else
            {
                // With an assembly given, it is resolved by simple name, first among loaded
                // assemblies and then as a dll in the application base directory.
                string fullClassName = sharpInfo.Namespace + "." + sharpInfo.ClassName;
                Sharpness = SharpnessFactory.Create(fullClassName, sharpInfo.AssemblyName);              
            }
        }
    }
}
