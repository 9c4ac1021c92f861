/*
 * Turns -key=value command-line arguments into properties. Keys it does not know are ignored, and
 * a repeated key keeps its last value.
 */
using System;

namespace privolio.UpdateSystem
{
    public class ArgsParser
    {
        public enum UserRights
        {
            Admin,
            User
        }

        public ArgsParser()
        {
            Rights = UserRights.User;
        }

        public UserRights Rights { get; set; }
        public string Guid { get; set; }
        public string Path { get; set; }
        public string ProcessName { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Splitting on every = cuts short any value that contains =: -path=C:\a=b gives Path C:\a.
        /// An argument with no value, such as -guid=, splits into one part and is skipped.
        /// </summary>
        public void ParseArgs(string[] args)
        {
            foreach (string arg in args)
            {
                string[] parsedArgs = arg.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                if (parsedArgs.Length < 2)
                {
                    continue;
                }
                switch (parsedArgs[0])
                {
                    case "-guid":
                        Guid = parsedArgs[1];
                        break;
                    case "-ver":
                        Version = parsedArgs[1];
                        break;
                    case "-path":
                        Path = parsedArgs[1];
                        break;
                    case "-process":
                        ProcessName = parsedArgs[1];
                        break;
                    case "-user":
                        try
                        {
                            // Enum.Parse is case-sensitive here, so only Admin, User or a number
                            // parse; anything else falls back to User.
                            Rights = (UserRights)Enum.Parse(typeof(UserRights), parsedArgs[1]);
                        }
                        catch (Exception)
                        {
                            Rights = UserRights.User;                           
                        }
                        break;
                }
            }
        }
    }
}
