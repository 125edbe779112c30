/*
 * Integration tests that run the real Program.Main through reflection on its own STA thread. They
 * wait until Controller reports it is initialized and a form is open, then drive the live window.
 * One class fixture shares that window across all tests. The orderer runs the tests in declaration
 * order, so the closing test comes last and earlier tests see a running simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace CellularSoftBody.Tests
{
    // Opens the window once, as Program.Main does
    public class WindowFixture : IDisposable
    {
        public Thread mainThread;
        public Form window;

        public WindowFixture()
        {
            // Main is private and static, hence NonPublic | Static. Windows Forms needs an STA
            // thread, and the apartment state must be set before Start.
            mainThread = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            mainThread.SetApartmentState(ApartmentState.STA);
            mainThread.Start();
            WindowTests.WaitFor(() => Controller.initialized && Application.OpenForms.Count > 0);
            window = Application.OpenForms[0];
        }

        public void Dispose()
        {
            if (mainThread.IsAlive)
            {
                // Invoke runs Close on the window's own thread. This is skipped when the closing
                // test has already ended the main thread.
                window.Invoke(new Action(window.Close));
                mainThread.Join(10000);
            }
        }
    }

    // Runs the tests in the order they are written, closing last
    public class InWrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            // Sorting on each method's metadata token gives their emitted order, which keeps
            // Close_EndsBothThreads last.
            return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    [TestCaseOrderer("CellularSoftBody.Tests.InWrittenOrder", "CellularSoftBody.Tests")]
    public class WindowTests : IClassFixture<WindowFixture>
    {
        WindowFixture fixture;

        public WindowTests(WindowFixture fixture)
        {
            this.fixture = fixture;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls at most 200 times, 50 ms apart, for roughly 10 s. The final assert checks
            // again, so a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void Start_ShowsBothOrganismsAndFreeCells_AndTheRedOneSwims()
        {
            Assert.Equal(new System.Drawing.Size(Config.WIDTH, Config.HEIGHT), fixture.window.ClientSize);
            Assert.Equal(302, Controller.organisms.Count);
            Assert.Equal(363, Controller.cells.Count);
            Cell red = Controller.o1.GetCell(1, 0);
            // Without any input, the red cell must move more than 20 units (x plus y distance)
            // away from (710, 700), which shows the simulation is running.
            WaitFor(() => Math.Abs(red.x - 710) + Math.Abs(red.y - 700) > 20);
        }

        [Fact]
        public void Steer_ArrowKeysSetTheirFields_AndUpSwimsTheBlueOne()
        {
            Cell head = Controller.o2.GetCell(0, 2);
            double startX = head.x;
            Keys[] keys = { Keys.Up, Keys.Left, Keys.Right };
            Func<bool>[] fields = { () => Controller.keyUp, () => Controller.keyLeft, () => Controller.keyRight };
            for (int i = 0; i < keys.Length; i++)
            {
                // Invoke is synchronous, so the handler and SetKey have run before the flag is
                // checked.
                Press(keys[i], "OnKeyDown");
                Assert.True(fields[i]());
                if (i == 0)
                {
                    // Only Up is checked for motion: while it is held, the head must drift more
                    // than 10 units left.
                    WaitFor(() => head.x < startX - 10);
                }
                Press(keys[i], "OnKeyUp");
                Assert.False(fields[i]());
            }
        }

        [Fact]
        public void Tearing_AStretchedCellBreaksOffIntoAnOrganismOfItsOwn()
        {
            int before = Controller.organisms.Count;
            Cell tip = Controller.o2.GetCell(20, 2);
            Cell neighbour = tip.n1;
            // Pulling the tip 40 units away stretches its link to n1; the test then waits until
            // the cell has been moved to another organism.
            tip.x += 40;
            WaitFor(() => tip.o != Controller.o2);

            // The torn-off cell must stand alone, with its link cleared on both sides.
            Assert.Equal(new[] { tip }, tip.o.cellsList);
            Assert.Null(tip.n1);
            Assert.NotSame(tip, neighbour.n4);
            Assert.True(Controller.organisms.Count > before);
        }

        [Fact]
        public void Close_EndsBothThreads()
        {
            // The private thread fields are read before closing, so they can still be joined
            // afterwards.
            Thread simulation = (Thread)typeof(Controller).GetField("simulationThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object gEngine = typeof(Controller).GetField("gEngine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Thread render = (Thread)typeof(GEngine).GetField("renderThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gEngine);

            fixture.window.Invoke(new Action(fixture.window.Close));

            // Join returns false if the thread is still running after 10 s.
            Assert.True(fixture.mainThread.Join(10000));
            Assert.True(simulation.Join(10000));
            Assert.True(render.Join(10000));
        }

        void Press(Keys key, string method)
        {
            // OnKeyDown and OnKeyUp are protected on Control; calling them raises the form's
            // KeyDown and KeyUp handlers.
            MethodInfo raise = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            fixture.window.Invoke(new Action(() => raise.Invoke(fixture.window, new object[] { new KeyEventArgs(key) })));
        }
    }
}
