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

        public void ParseArgs(string[] args)
        {
            foreach (string arg in args)
            {
                string[] parsed_args = arg.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                if (parsed_args.Length < 2)
                {
                    continue;
                }
                switch (parsed_args[0])
                {
                    case "-guid":
                        Guid = parsed_args[1];
                        break;
                    case "-ver":
                        Version = parsed_args[1];
                        break;
                    case "-path":
                        Path = parsed_args[1];
                        break;
                    case "-process":
                        ProcessName = parsed_args[1];
                        break;
                    case "-user":
                        try
                        {
                            Rights = (UserRights)Enum.Parse(typeof(UserRights), parsed_args[1]);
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
