using System;
using System.Windows.Input;
using Garleria.WPF;
using SystemToolsWindows.StartupItems;

namespace GUI.Win.Model
{
    public class StartupProgramWrapper
    {
        public StartupProgramEventArgs StartupProgram { get; }

        public ICommand ToggleCommand { get; }

        public StartupProgramWrapper(StartupProgramEventArgs startupProgram, Func<StartupProgramEventArgs, bool> changeState)
        {
            StartupProgram = startupProgram;
            // The command ignores its parameter and discards changeState's result; it always
            // passes the wrapped program.
            ToggleCommand = new RelayCommand(p => changeState(StartupProgram));
        }
    }
}
