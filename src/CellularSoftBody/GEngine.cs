/*
 * Renders the simulation on its own thread. Each frame clears an offscreen bitmap, has every
 * organism draw onto it, and copies it to the panel's graphics in one call. The whole frame runs
 * inside lock(this), the same object Controller.Tick locks while splitting cells, so a frame never
 * shows a half-detached cell.
 */
using System.Drawing;
using System.Threading;

namespace CellularSoftBody
{
    class GEngine
    {
        // Used for Drawing
        private Graphics drawHandle;

        // Thread for running simulation, draw each tick
        private Thread renderThread;

        public double fps;

        public GEngine(Graphics g)
        {
            drawHandle = g;
            fps = 0;
        }

        public void Init()
        {
            renderThread = new Thread(new ThreadStart(Render));
            renderThread.Start();
        }

        // Stop renderThread thread
        public void Stop()
        {
            renderThread.Abort();
        }

        void Render()
        {
            // The bitmap is sized once from the panel when the thread starts.
            Bitmap bmp = new Bitmap(Controller.canvas.Width, Controller.canvas.Height);
            Graphics g = Graphics.FromImage(bmp);

            // Wait for Simulation engine to load
            while (!Controller.initialized) ;

            // Used for fps-counter
            Counter clock;


            // Main loop
            while (Controller.running)
            {
                // The frame time is measured inside the lock, so fps covers only drawing and
                // copying, not any wait for the lock.
                lock(this)
                { 

                // Used for fps-counter
                clock = new Counter();

                // Start fps-counter
                clock.Start();

                // Draw background
                g.FillRectangle(Brushes.Black, 0, 0, Controller.canvas.Width, Controller.canvas.Height);

                // Draw all Cells
                foreach (Organism o in Controller.organisms) { o.Draw(g); }
                drawHandle.DrawImage(bmp, 0, 0);

                // Stop fps-counter
                clock.Stop();
           
                // Calculate FPS
                fps = 1000000000.0 / clock.NanoSeconds;
                }
            }
            // When running turns false, the render thread also stops the controller.
            Controller.Stop();
        }
    }
}
