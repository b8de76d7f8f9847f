/*
 * Enables or disables a fixed list of menu commands together, looking up each ID in the
 * GuidList.guidEVBENORStudioCmdSet command set through the menu command service held in
 * EVBENORStudio.MCS.
 */
using System.ComponentModel.Design;

#pragma warning disable 1591

namespace BelraVex.ObmeRix
{
    public sealed class CommandManager
    {
        private static int[] Commands = new int[]
        {
            257, 268, 266, 258, 259, 267, 269, 310, 260, 265,
            307, 297, 308, 309, 261, 262, 263, 264, 4499
        };

        public static void EnableCommands(bool enabled)
        {
            // With no service set, the call returns without changing any command.
            if (EVBENORStudio.MCS == null)
            {
                return;
            }

            foreach (var commandId in Commands)
            {
                CommandID menuCommandId = new CommandID(GuidList.guidEVBENORStudioCmdSet, commandId);
                MenuCommand cmd = EVBENORStudio.MCS.FindCommand(menuCommandId);

                // IDs the service cannot find are skipped rather than failing.
                if (cmd != null)
                {
                    cmd.Enabled = enabled;
                }
            }
        }
    }
}
