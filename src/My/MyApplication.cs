namespace EvdaZo.My {
    
    
    /// <summary>
    /// 提供特定于应用程序的功能和行为
    /// </summary>
    /// <seealso cref="Microsoft.VisualBasic.ApplicationServices.ApplicationBase" />
    internal class MyApplication : Microsoft.VisualBasic.ApplicationServices.ApplicationBase {
    }
}
