/*
 * Owns the global simulation state and the simulation thread. StartGraphics launches the render
 * engine on the panel, and StartSimulation starts Run, which builds the scene in Init and then
 * repeats Tick while running is true. Cells and organisms add themselves to the shared cells and
 * organisms lists when constructed. Each Tick runs every organism's PreTick, then every Tick, then
 * detaches the cells queued in cellsToRemove under a lock on the render engine, and finally
 * applies steering pushes to chosen cells.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CellularSoftBody
{
    static class Controller
    {
        public static bool running = false; // Stop simulation when false
        public static bool initialized = false;

        /// <summary>
        /// Shared generator for starting orientations and scattered positions.
        /// </summary>
        public static Random random = new Random();

        // GEngine
        static GEngine gEngine;

        // Canvas
        public static Panel canvas;

        // Thread for running simulation
        static Thread simulationThread;

        // Organisms
        public static Organism o1;
        public static Organism o2;

        // All cells are stored here for easy access
        public static List<Cell> cells;

        // All organisms are stored here for easy access
        public static List<Organism> organisms;

        /// <summary>
        /// Cells whose bonds broke during the current PreTick pass; emptied once they have been
        /// split off in Tick.
        /// </summary>
        public static List<Cell> cellsToRemove;

        // tps = Ticks Per Second
        public static double tps;

        // fps = Frames Per Second
        public static double fps;

        /// <summary>
        /// Ticks left until the next timed tick and console report. It is reloaded with the last
        /// measured tps, so reports come about once a second.
        /// </summary>
        public static int consoleCounter;

        /// <summary>
        /// Extra text appended to each console report.
        /// </summary>
        public static string console;


        /// <summary>
        /// Steering input for organism o2, read on every Tick.
        /// </summary>
        public static bool keyUp = false;
        public static bool keyLeft = false;
        public static bool keyRight = false;

        
        // Start simulation thread
        public static void StartSimulation()
        {
            running = true;
            simulationThread = new Thread(new ThreadStart(Run));
            simulationThread.Start();
        }

        // Start GEngine
        public static void StartGraphics(Panel panel)
        {
            // The render thread loops only while running is true, so running is set here as well
            // as in StartSimulation.
            running = true;
            canvas = panel;
            gEngine = new GEngine(canvas.CreateGraphics());
            gEngine.Init();
        }


        // Stop SimulationThread thread
        public static void Stop()
        {
            // Ends both worker threads; Run calls this itself once running turns false.
            gEngine.Stop();
            simulationThread.Abort();
        }


        
        static void Run()
        {
            Init();

            // Main loop
            while (running)
            {
                // Used for tps-counter
                Counter clock = new Counter();

                // Start tps-counter
                if (consoleCounter == 0)
                {
                    // Only the tick that starts when the countdown reaches zero is timed.
                    clock.Start();
                }

                // Tick
                Tick();

                // Stop tps-counter
                if (consoleCounter == 0)
                {
                    clock.Stop();
                    // tps is extrapolated from the duration of a single tick. A 0.5 ms tick gives
                    // 2000 tps, and the next 2000 ticks skip timing, so the report repeats about
                    // once a second.
                    tps = 1000000000.0 / clock.NanoSeconds;
                    consoleCounter = (int)tps;
                    fps = gEngine.fps;

                    // Write debug information in console
                    Console.Clear();
                    Console.WriteLine("Organisms:         " + organisms.Count);
                    Console.WriteLine("Cells:             " + cells.Count);
                    Console.WriteLine("Ticks per second:  " + (long)(tps) + " tps");
                    Console.WriteLine("Frames per second: " + (long)(fps));
                    Console.WriteLine(console);
                }
                else
                {
                    consoleCounter--;
                }
            }
            Stop();
        }

        // Initialize simulation
        static void Init()
        {
            console = "";
            consoleCounter = 0;
            // The lists must exist before any Organism or Cell constructor runs, because both
            // constructors add themselves to them.
            cells = new List<Cell>();
            organisms = new List<Organism>();
            cellsToRemove = new List<Cell>();
            o1 = new Organism();
            double size = 10;

            // o1 layout: rows 0 and 2 hold columns 1–3, and row 1 holds columns 0–9. The odd row 1
            // is shifted right by half a size to match the offset-row rule in Cell.Init. Spacing
            // equals size, so every bond starts at rest length.
            o1.AddCell(1, 0, new Cell(700 + size * 1, 700 + size * 0, size, o1));
            o1.AddCell(2, 0, new Cell(700 + size * 2, 700 + size * 0, size, o1));
            o1.AddCell(3, 0, new Cell(700 + size * 3, 700 + size * 0, size, o1));

            o1.AddCell(0, 1, new Cell(700 + size * 0 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(1, 1, new Cell(700 + size * 1 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(2, 1, new Cell(700 + size * 2 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(3, 1, new Cell(700 + size * 3 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(4, 1, new Cell(700 + size * 4 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(5, 1, new Cell(700 + size * 5 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(6, 1, new Cell(700 + size * 6 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(7, 1, new Cell(700 + size * 7 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(8, 1, new Cell(700 + size * 8 + size/2, 700 + size * 1, size, o1));
            o1.AddCell(9, 1, new Cell(700 + size * 9 + size/2, 700 + size * 1, size, o1));

            o1.AddCell(1, 2, new Cell(700 + size * 1, 700 + size * 2, size, o1));
            o1.AddCell(2, 2, new Cell(700 + size * 2, 700 + size * 2, size, o1));
            o1.AddCell(3, 2, new Cell(700 + size * 3, 700 + size * 2, size, o1));

            o1.brush = Brushes.Red;

            // Init follows the last AddCell so that the neighbour links see the complete grid.
            o1.Init();

            o2 = new Organism();
            size = 10;
            // o2 is a 7×5 hexagonal block without grid corners (0,0) and (0,4), with odd rows
            // offset by half a size, followed by a tail at columns 7–20 along row 2.
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    if (!(i == 0 && j == 0))
                    {
                        if (!(i == 0 && j == 4))
                        {
                            Cell c = new Cell(600 + size * (i + ((j % 2) / 2.0)), 100 + size * j, size, o2);
                            o2.AddCell(i, j, c);
                        }
                    }
                }
            }
            for (int i = 7; i < 21; i++)
            {
                Cell c = new Cell(600 + size * (i), 100 + size * 2, size, o2);
                o2.AddCell(i, 2, c);
            }
            o2.brush = Brushes.Blue;

            o2.Init();


            double maxsize = 10;
            double randomsize = 0;
            // Scatters 300 single-cell organisms with centres at least half a size from every
            // wall; randomsize is 0, so each one has size 10.
            for (int i = 0; i < 300; i++)
            {
                Organism o3 = new Organism();
                double sizet = maxsize + randomsize * random.NextDouble();
                double halfSizet = sizet / 2;
                Cell c = new Cell((float)(halfSizet + (random.NextDouble() * (Config.WIDTH - sizet))), (float)(halfSizet + (random.NextDouble() * (Config.HEIGHT - sizet))), sizet, o3);
                o3.AddCell(0, 0, c);
                // A single pass pushes the new cell straight away from each existing cell it
                // overlaps, by the amount of overlap. Any overlap that remains is handled by the
                // collision pass in Cell.PreTick once ticking starts.
                for (int j = 0; j < cells.Count; j++)
                {
                    Cell d = cells.ElementAt(j);
                    if (d != c)
                    {
                        double dist = c.DistanceTo(d);
                        if (dist < (c.size + d.size) / 2)
                        {
                            c.x -= Math.Cos(Math.Atan2(d.y - c.y, d.x - c.x)) * ((c.size + d.size) / 2 - dist);
                            c.y -= Math.Sin(Math.Atan2(d.y - c.y, d.x - c.x)) * ((c.size + d.size) / 2 - dist);
                        }
                    }
                }

                o3.Init();
            }
            // The render thread spins until this flag is set, so setting it is the last step.
            initialized = true;
        }

        /// <summary>
        /// Every PreTick finishes before any Tick, so all forces come from one consistent set of
        /// positions.
        /// </summary>
        static void Tick()
        {
            // Loop for each Organism
            foreach (Organism o in organisms)
            {
                o.PreTick();
            }
            foreach (Organism o in organisms)
            {
                // Tick Organism
                o.Tick();
            }

            // Detaching a cell changes grids, neighbour links and the organisms list that the
            // render thread walks. The work is therefore done while holding the same lock
            // GEngine.Render takes around each frame.
            if(cellsToRemove.Count > 0)
            {
                Console.WriteLine("1");
                lock (gEngine)
                {
                    Console.WriteLine("2");
                    foreach (Cell c in cellsToRemove)
                    {
                        // The cell leaves its old grid and the old organism is re-initialised, so
                        // its former neighbours drop their links to it and get new surface counts
                        // and friction. RemoveCell resets ox and oy to 0, which matches the
                        // AddCell(0, 0) below.
                        c.o.RemoveCell(c.ox, c.oy);
                        c.o.Init();

                        Brush t = c.o.brush;
                        // The detached cell becomes a one-cell organism with the same colour; the
                        // new Organism adds itself to Controller.organisms.
                        c.o = new Organism();
                        c.o.brush = t;
                        c.o.AddCell(0, 0, c);

                        // c's own slots still name its old neighbours here, because they are only
                        // recomputed by the c.o.Init() that follows. Each former neighbour's
                        // opposite slot is cleared.
                        if(c.n1 != null)
                        {
                            c.n1.n4 = null;
                        }
                        if (c.n2 != null)
                        {
                            c.n2.n5 = null;
                        }
                        if (c.n3 != null)
                        {
                            c.n3.n6 = null;
                        }
                        if (c.n4 != null)
                        {
                            c.n4.n1 = null;
                        }
                        if (c.n5 != null)
                        {
                            c.n5.n2 = null;
                        }
                        if (c.n6 != null)
                        {
                            c.n6.n3 = null;
                        }
                        

                        // In the one-cell grid every slot comes back empty, so the cell gets
                        // surfaceArea 6 and turns only by inertia from the next tick on.
                        c.o.Init();
                        c.seperate = false;
                    }
                    Console.WriteLine("3");
                    cellsToRemove.Clear();
                }
            }

            // Constant steering for o1: cells (3,0) and (3,2) are pushed against their own
            // orientation every tick, with (3,0) pushed 1.1 times harder. GetCell returns null
            // once a cell has split off, which skips its push.
            Cell r;
            double temp = Config.tempSpeed;
            r = o1.GetCell(3,0);
            if (r != null)
            {
                r.xv -= temp * 1.1* Math.Cos(r.dir);
                r.yv -= temp * 1.1* Math.Sin(r.dir);
            }
            r = o1.GetCell(3, 2);
            if (r != null)
            {
                r.xv -= temp * Math.Cos(r.dir);
                r.yv -= temp * Math.Sin(r.dir);
            }

            // Up alone fires both o2 groups. Up with Left fires only cells (6,0) and (6,1), Up
            // with Right only (6,3) and (6,4), and Up with both fires both. Each push is
            // 1.5·tempSpeed against the cell's orientation.
            if (keyUp)
            {
                if (keyLeft || !keyRight)
                {
                    r = o2.GetCell(6, 0);
                    if (r != null)
                    {
                        r.xv -= temp * 1.5 * Math.Cos(r.dir);
                        r.yv -= temp * 1.5 * Math.Sin(r.dir);
                    }
                    r = o2.GetCell(6, 1);
                    if (r != null)
                    {
                        r.xv -= temp * 1.5 * Math.Cos(r.dir);
                        r.yv -= temp * 1.5 * Math.Sin(r.dir);
                    }
                }
            }
            if (keyUp)
            {
                if (keyRight || !keyLeft)
                {
                    r = o2.GetCell(6, 3);
                    if (r != null)
                    {
                        r.xv -= temp * 1.5 * Math.Cos(r.dir);
                        r.yv -= temp * 1.5 * Math.Sin(r.dir);
                    }
                    r = o2.GetCell(6, 4);
                    if (r != null)
                    {
                        r.xv -= temp * 1.5 * Math.Cos(r.dir);
                        r.yv -= temp * 1.5 * Math.Sin(r.dir);
                    }
                }
            }
        }
    }
}
