namespace EvdaZo.My {
    
    
    /// <summary>
    /// 使在该项目内可以访问特定于计算机的资源。
    /// </summary>
    /// <seealso cref="Microsoft.VisualBasic.Devices.Computer" />
    internal class MyComputer : Microsoft.VisualBasic.Devices.Computer {
    }
}
