namespace CloudConnector.Domain
{
    /// <summary>
    /// The client modules. Each name is also the module's folder and process name, and "Start" + name is its command line switch.
    /// </summary>
    public enum ClientModuleIdentifier
    {
        CloudConnector,
        QuataRenY,
        Scheduler,
        CloudPaymentTerminalManager
    }
}
