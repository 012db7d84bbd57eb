/*
 * Tests the command types. DelegatedCommand is built from functions or from a watched property;
 * ParameterizedCommand and VisualizableCommand bind a parameter of their own; WrappedCommand can
 * be switched off and raises events around execution. The last tests check when ICommand.Execute
 * waits for the command's task: it waits on a thread without a UI context, and returns at once
 * with FireAndForget or on a thread whose SynchronizationContext never runs posted work.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Drawing;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class CommandTests
    {
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value stays the same.
        /// </summary>
        private sealed class Model : INotifyPropertyChanged
        {
            private bool _isReady;
            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsReady
            {
                get => _isReady;
                set { _isReady = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReady))); }
            }
        }

        [Fact]
        public async Task DelegatedCommandInfersItsReturnTypeAndAsksItsPredicate()
        {
            // The predicate receives the parameter as an int; canExecute is false for 0 and
            // negative numbers.
            var command = DelegatedCommand.WithFunc<int, string>(n => Task.FromResult("#" + n), canExecute: n => n > 0);
            ICommand plain = command;

            // The return type comes from the function's result type, string here.
            Assert.Equal(ValueTypes.String, command.ReturnType);
            Assert.True(plain.CanExecute(3));
            Assert.False(plain.CanExecute(0));
            // A string parameter is refused before the predicate is asked.
            Assert.False(plain.CanExecute("3")); // a parameter of another type cannot execute
            Assert.Equal("#3", await command.ExecuteWithResultAsync<string>(3));
            // xUnit's ThrowsAsync<Exception> requires exactly Exception, not a subclass, so the
            // mismatch must throw the base type.
            await Assert.ThrowsAsync<Exception>(() => command.ExecuteWithResultAsync<int>(3)); // asked for another result type
        }

        [Fact]
        public void PropertyChainCommandFollowsTheObservedProperty()
        {
            var model = new Model();
            // CanExecute follows model.IsReady through the property expression.
            var command = DelegatedCommand.WithPropertyChain(() => Task.CompletedTask, () => model.IsReady);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(((ICommand)command).CanExecute(null));
            model.IsReady = true;
            // One change of the watched property raises CanExecuteChanged once.
            Assert.Equal(1, raised);
            Assert.True(((ICommand)command).CanExecute(null));
        }

        [Fact]
        public async Task ParameterizedCommandExecutesWithItsBoundParameter()
        {
            int? executedWith = null;
            var inner = DelegatedCommand.WithFunc<int>(n => { executedWith = n; return Task.CompletedTask; }, n => n > 0);
            // Bound to 0, which the inner predicate refuses.
            var command = new ParameterizedCommand(inner, 0);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(command.CanExecute);
            command.Parameter = 5;
            // Binding 5 makes the command executable and raises CanExecuteChanged exactly once.
            Assert.Equal((true, 1), (command.CanExecute, raised));

            // The bound 5 is used in place of the argument 99.
            await ((IAsyncCommand)command).ExecuteAsync(99); // the bound parameter wins
            Assert.Equal(5, executedWith);
        }

        [Fact]
        public async Task VisualizableCommandShowsObservableTextsAndFallsBackToItsParameter()
        {
            int? executedWith = null;
            var name = new ObservableValue<string> { Value = "Save" };
            var command = DelegatedCommand.WithFunc<int>(n => { executedWith = n; return Task.CompletedTask; })
                .AsVisualizable(new ObservableValue<IGeometry> { Value = PredefinedGeometry.Pencil }, name, new ObservableValue<string>());
            string changed = null;
            ((VisualizableCommand<int>)command).PropertyChanged += (s, e) => changed = e.PropertyName;

            // Changing the observable name updates DisplayName and raises PropertyChanged for it.
            name.Value = "Save all";
            Assert.Equal(("Save all", nameof(IVisualizableCommand.DisplayName)), (command.DisplayName, changed));
            Assert.Same(PredefinedGeometry.Pencil, command.Icon);

            command.Parameter = 4;
            // A string cannot be an int, so the bound parameter 4 is used instead.
            await command.ExecuteAsync("not an int"); // a parameter of another type: the bound one is used
            Assert.Equal(4, executedWith);
        }

        [Fact]
        public async Task WrappedCommandCanBeForcedOffAndReportsAroundExecution()
        {
            var runs = 0;
            var wrapped = new WrappedCommand<IAsyncCommand>(DelegatedCommand.WithFunc(() => { runs++; return Task.CompletedTask; }));
            var events = "";
            wrapped.BeforeExecute += () => events += "before ";
            wrapped.AfterExecute += () => events += "after";
            var changed = 0;
            wrapped.CanExecuteChanged += (s, e) => changed++;

            // Switching ForceDisabled on raises CanExecuteChanged once, and ExecuteAsync then does
            // not run the inner command.
            wrapped.ForceDisabled = true;
            await wrapped.ExecuteAsync(null);
            Assert.Equal((false, 0, 1), (wrapped.CanExecute(null), runs, changed));

            wrapped.ForceDisabled = false;
            // Once re-enabled, the synchronous Execute runs the command, with BeforeExecute before
            // it and AfterExecute after it.
            wrapped.Execute(null);
            Assert.Equal((true, 1, "before after"), (wrapped.CanExecute(null), runs, events));
        }

        // CommandBase.cs: ICommand.Execute waited for the task only with FireAndForget (inverted).
        [Fact]
        public async Task ExecuteWaitsForTheCommandUnlessFireAndForget()
        {
            var finished = false;
            // ConfigureAwait(false) lets the continuation run without the caller's context, so a
            // waiting Execute can finish.
            var waited = DelegatedCommand.WithFunc(async () => { await Task.Delay(30).ConfigureAwait(false); finished = true; });
            await Task.Run(() => ((ICommand)waited).Execute(null)); // off a UI thread, where a wait cannot block the command
            Assert.True(finished);

            var gate = new TaskCompletionSource<bool>();
            var fired = DelegatedCommand.WithFunc(() => gate.Task);
            fired.FireAndForget = true;
            try
            {
                // The gate stays open-ended until finally, so Execute returning within five
                // seconds shows that it did not wait.
                Assert.True(Task.Run(() => ((ICommand)fired).Execute(null)).Wait(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // Completes the gate so the command's pending task ends after the test.
                gate.SetResult(true);
            }
        }

        // CommandBase.cs: on a UI thread, ICommand.Execute blocked the thread that the command's await posts back to.
        [Fact]
        public void ExecuteOnAUiThreadDoesNotWaitForTheCommand()
        {
            var command = DelegatedCommand.WithFunc(async () => await Task.Delay(30));
            var ui = new Thread(() =>
            {
                // The thread gets a context that drops posted callbacks, so the command's
                // continuation never runs there; an Execute that waited would never return.
                SynchronizationContext.SetSynchronizationContext(new BlockedUiContext());
                ((ICommand)command).Execute(null);
            }) { IsBackground = true };
            ui.Start();
            // Join fails after five seconds if Execute blocked; IsBackground lets the process end
            // even with the thread still stuck.
            Assert.True(ui.Join(TimeSpan.FromSeconds(5)));
        }

        // A UI thread's context: what is posted runs only when the thread is free again (here, not in the test).
        private sealed class BlockedUiContext : SynchronizationContext
        {
            /// <summary>
            /// Discards the callback, as a UI thread busy with the test would never get to it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }
    }
}
