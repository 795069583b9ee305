// Stand-in for Visual Studio's command bars (the host program is not rebuilt): named bars that hold commands,
// from which the stand-in's menus are built.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.CommandBars
{
    public class _CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

        internal _CommandBars(params string[] names)
        {
            foreach (string name in names)
            {
                bars.Add(name, new CommandBar());
            }
        }

        public CommandBar this[object Index]
        {
            get
            {
                CommandBar bar;
                if (!bars.TryGetValue((string)Index, out bar))
                {
                    throw new ArgumentException("No command bar is named " + Index);
                }
                return bar;
            }
        }
    }

    public class CommandBar
    {
        internal readonly List<Command> Commands = new List<Command>();
    }
}
