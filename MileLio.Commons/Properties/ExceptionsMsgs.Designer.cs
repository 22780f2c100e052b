namespace MileLio.Commons.Properties {
    using System.Resources;
    
    
    /// <summary>
    /// Strongly typed access to the ExceptionsMsgs resource strings.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class ExceptionsMsgs {
        
        private static ResourceManager resourceMan;
        
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new ResourceManager("MileLio.Commons.Properties.ExceptionsMsgs", typeof(ExceptionsMsgs).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable");
            }
        }
    }
}
