/*
 * Process-wide singleton that holds the optional logger. Current creates the instance lazily under
 * a lock on the type. Both Log overloads do nothing while Logger is null, so logging stays off
 * until Main assigns one.
 */
namespace privolio.UpdateSystem
{
    public class ProgramSettings
    {
        private ProgramSettings()
        { }

        private static ProgramSettings obj = null;

        public static ProgramSettings Current
        {
            get
            {
                if (obj == null)
                {
                    lock (typeof(ProgramSettings))
                    {
                        if (obj == null)
                        {
                            obj = new ProgramSettings();
                        }
                    }
                }

                return obj;
            }
        }

        public PlainLogger Logger { get; set; }

        public void Log(LogStatus status, string message)
        {
            if (Logger != null)
            {
                Logger.WriteLog(status, message);
            }
        }

        /// <summary>
        /// Messages without a status are logged as Note.
        /// </summary>
        public void Log(string message)
        {
            Log(LogStatus.Note, message);
        }
    }
}
