namespace ECG.Print
{
    /// <summary>
    /// A page that prints from the main window's print button: it enables the button through
    /// SetEnable, and PrintMenuSelected prints.
    /// </summary>
    public interface IPrintMenu
    {
        delegate void Enabler(bool enable);

        event Enabler SetEnable;

        void PrintMenuSelected();
    }
}
