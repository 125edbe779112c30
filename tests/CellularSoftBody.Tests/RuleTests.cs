/*
 * Unit tests for hex neighbour linking, wall bouncing, organism drawing and the Counter timer.
 * Each test starts from freshly emptied Controller lists. The wall test steps every organism found
 * in Controller.organisms, so leftovers from other tests would be stepped too.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Xunit;

namespace CellularSoftBody.Tests
{
    // Rules the simulation rests on; Controller keeps its state in static fields,
    // so no tests run in parallel (xunit.runner.json)
    public class RuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one.
        /// </summary>
        public RuleTests()
        {
            Controller.cells = new List<Cell>();
            Controller.organisms = new List<Organism>();
            Controller.cellsToRemove = new List<Cell>();
        }

        [Fact]
        public void OrganismInit_LinksHexNeighboursOnEvenAndOddRows()
        {
            Organism o = new Organism();
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    // Odd rows shift right by half the 10-unit spacing, which gives a hex layout:
                    // cell (1,1) sits at x=115, y=110.
                    o.AddCell(x, y, new Cell(100 + 10 * x + 5 * (y % 2), 100 + 10 * y, 10, o));
                }
            }
            o.Init();

            // Neighbours run clockwise from the west. For odd row 1, the row above contributes
            // columns 1 and 2, and the row below contributes columns 2 and 1.
            Cell odd = o.GetCell(1, 1);
            Assert.Same(o.GetCell(0, 1), odd.n1);
            Assert.Same(o.GetCell(1, 0), odd.n2);
            Assert.Same(o.GetCell(2, 0), odd.n3);
            Assert.Same(o.GetCell(2, 1), odd.n4);
            Assert.Same(o.GetCell(2, 2), odd.n5);
            Assert.Same(o.GetCell(1, 2), odd.n6);
            Assert.Equal(6, odd.neighbours);

            // On an even row the shift reverses, so the rows above and below contribute columns 0
            // and 1.
            Cell even = o.GetCell(1, 2);
            Assert.Same(o.GetCell(0, 2), even.n1);
            Assert.Same(o.GetCell(0, 1), even.n2);
            Assert.Same(o.GetCell(1, 1), even.n3);
            Assert.Same(o.GetCell(2, 2), even.n4);
            Assert.Same(o.GetCell(1, 3), even.n5);
            Assert.Same(o.GetCell(0, 3), even.n6);

            // Corner (0,0) keeps only east (1,0) and south-east (0,1); the other four would be off
            // the grid and stay null.
            Cell corner = o.GetCell(0, 0);
            Assert.Null(corner.n1);
            Assert.Null(corner.n2);
            Assert.Null(corner.n3);
            Assert.Null(corner.n6);
            Assert.Equal(2, corner.neighbours);
        }

        [Fact]
        public void CellPreTick_BouncesOffAllFourWalls()
        {
            // Each cell starts 2 units from a wall and moves toward it; after one PreTick the
            // matching velocity must point away from that wall.
            Cell left = NewCell(2, 450, -1, 0);
            Cell right = NewCell(Config.WIDTH - 2, 450, 1, 0);
            Cell top = NewCell(800, 2, 0, -1);
            Cell bottom = NewCell(800, Config.HEIGHT - 2, 0, 1);
            foreach (Organism o in Controller.organisms) { o.PreTick(); }

            Assert.True(left.xv > 0);
            Assert.True(right.xv < 0);
            Assert.True(top.yv > 0);
            Assert.True(bottom.yv < 0);
        }

        [Fact]
        public void OrganismDraw_FillsItsOutlineWithItsBrush()
        {
            Organism o = new Organism();
            o.AddCell(0, 0, new Cell(50, 50, 40, o));
            o.brush = Brushes.Red;
            o.Init();
            // The fill is checked on the centre row. The pixel 15 right of centre must be red, and
            // the one 30 right must still be black.
            Bitmap bmp = new Bitmap(100, 100);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                o.Draw(g);
            }

            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(65, 50).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(80, 50).ToArgb());
        }

        [Fact]
        public void Counter_MeasuresSleepsThatAddUp_AndClears()
        {
            // Start/Stop pairs add up: two 100 ms sleeps give about 0.2 s. The upper bound of 0.4
            // allows for scheduling delay, and NanoSeconds is the same total times 1e9.
            Counter clock = new Counter();
            clock.Start();
            Thread.Sleep(100);
            clock.Stop();
            clock.Start();
            Thread.Sleep(100);
            clock.Stop();
            Assert.InRange(clock.Seconds, 0.2, 0.4);
            Assert.InRange(clock.NanoSeconds, 2e8, 4e8);

            clock.Clear();
            Assert.Equal(0, clock.Seconds);
        }

        static Cell NewCell(double x, double y, double xv, double yv)
        {
            Organism o = new Organism();
            Cell c = new Cell(x, y, 10, o);
            c.xv = xv;
            c.yv = yv;
            o.AddCell(0, 0, c);
            o.Init();
            return c;
        }
    }
}
