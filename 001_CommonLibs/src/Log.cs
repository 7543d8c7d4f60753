namespace CommonLibs
{
    /// <summary>
    /// The program's log: one line a call, written by Utils.LogWrite.
    /// </summary>
    public static class Log
    {
        public static void Write(string message)
        {
            Utils.LogWrite(message);
        }
    }
}
