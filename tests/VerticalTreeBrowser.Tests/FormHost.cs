using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VerticalTreeBrowser3;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VerticalTreeBrowser.Tests
{
    /// <summary>The tests that run forms; when they are done the UI thread ends, so that the test process can exit.</summary>
    [CollectionDefinition("BrowserForm")]
    public class BrowserFormCollection : ICollectionFixture<BrowserFormCollection.UiThreadEnd>
    {
        public sealed class UiThreadEnd : IDisposable
        {
            public void Dispose()
            {
                FormHost.EndUiThread();
            }
        }
    }

    /// <summary>Runs the program's BrowserForm as the program does and drives it as a user would.</summary>
    internal static class FormHost
    {
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        internal static readonly string WatchPage = new Uri(Path.Combine(Root, "stubs", "youtube", "watch.html")).AbsoluteUri;

        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "VerticalTreeBrowser.csproj")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        /// <summary>
        /// One STA thread runs Application.Run for every test's form: Mono's WinForms binds its
        /// synchronization context to the first UI thread, so a second one would never resume an await.
        /// </summary>
        private static Thread uiThreadLoop;
        private static readonly Control UiThread = StartUiThread();

        private static Control StartUiThread()
        {
            Control starter = null;
            Exception failure = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    starter = new Control();
                    starter.CreateControl();
                }
                catch (Exception error)
                {
                    failure = error;
                }
                ready.Set();
                if (failure == null)
                {
                    Application.Run();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.Wait(TimeSpan.FromMinutes(1)) || failure != null)
            {
                throw new InvalidOperationException("the UI thread did not start", failure);
            }
            uiThreadLoop = thread;
            return starter;
        }

        internal static void EndUiThread()
        {
            UiThread.BeginInvoke(new Action(Application.ExitThread));
            Assert.True(uiThreadLoop.Join(TimeSpan.FromSeconds(30)), "the UI thread did not end");
        }

        /// <summary>Shows the program's form on the UI thread, drives it from its Shown event, then closes it.</summary>
        internal static void Drive(string address, Func<BrowserForm, Task> drive)
        {
            ExceptionDispatchInfo failure = null;
            var closed = new ManualResetEventSlim();
            UiThread.BeginInvoke(new Action(() =>
            {
                var form = new BrowserForm(address);
                form.Shown += async (sender, e) =>
                {
                    try
                    {
                        await drive(form);
                    }
                    catch (Exception error)
                    {
                        failure = ExceptionDispatchInfo.Capture(error);
                    }
                    form.Close();
                };
                form.FormClosed += (sender, e) => closed.Set();
                form.Show();
            }));
            Assert.True(closed.Wait(TimeSpan.FromMinutes(3)), "the form did not close");
            failure?.Throw();
        }

        internal static T OnUiThread<T>(Func<T> work)
        {
            return (T)UiThread.Invoke(work);
        }

        /// <summary>Writes a local page with this body and title and gives its file:// address.</summary>
        internal static string LocalPage(string title, string body)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, "<!DOCTYPE html><title>" + title + "</title>" + body);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>What the page gives for this expression, JSON-encoded, read through the form's web view.</summary>
        internal static Task<string> Page(BrowserForm form, string expression)
        {
            return form.webView.ExecuteScriptAsync(expression);
        }

        internal static Task PageIs(BrowserForm form, string expression, string json)
        {
            return Until(async () => await Page(form, expression) == json, expression + " == " + json);
        }

        internal static Task Until(Func<bool> condition, string what)
        {
            return Until(() => Task.FromResult(condition()), what);
        }

        internal static async Task Until(Func<Task<bool>> condition, string what)
        {
            for (var tries = 0; tries < 100; tries++)
            {
                if (await condition())
                {
                    return;
                }
                await Task.Delay(200);
            }
            throw new XunitException("timed out waiting for " + what);
        }

        /// <summary>Waits until the status timer has shown the stand-in watch page in the panel.</summary>
        internal static Task WatchPageShown(BrowserForm form)
        {
            return Until(() => form.titleLabel.Text.StartsWith("Stand-in"), "the stand-in page in the panel");
        }

        /// <summary>Raises what a user's scroll, commit or key press raises (OnScroll, OnSelectionChangeCommitted, OnKeyDown).</summary>
        internal static void UserDoes(Control control, string handler, EventArgs args)
        {
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }
    }
}
