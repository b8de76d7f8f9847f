using System.ComponentModel.Design;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A class used to implement common actions relating to the extension's menu commands.
    /// </summary>
    public sealed class CommandManager
    {
        /// <summary>
        /// Command ids within the guidEVBENORStudioCmdSet command set that EnableCommands switches
        /// as a group; a command missing from this list keeps its own state.
        /// </summary>
        static int[] Commands = new int[]
        {
   257,
   266,
   258,
   259,
   310,
   260,
   265,
   307,
   297,
   308,
   309,
   261,
   262,
   263,
   264,
   4499,
   4505,
   4608
        };

        /// <summary>
        /// Enables or disables ObmeRix commands based on the specified parameter.
        /// </summary>
        public static void EnableCommands(bool enable)
        {
            // With no menu command service available there is nothing to switch, so the call does
            // nothing.
            if (ObmeRix.MCS == null)
                return;

            foreach (int commandId in Commands)
            {
                CommandID commonCommandId = new CommandID(GuidList.guidEVBENORStudioCmdSet, commandId);
                MenuCommand command = ObmeRix.MCS.FindCommand(commonCommandId);
                // Ids not registered with the service are skipped rather than failing.
                if (command != null)
                {
                    command.Enabled = enable;
                }
            }
        }
    }
}
