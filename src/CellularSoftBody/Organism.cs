/*
 * Groups cells into one body. A 50×50 grid indexed by hexagonal column and row supplies each
 * cell's neighbours, and a list in insertion order is what PreTick, Tick, Init and Draw iterate.
 * Init must run after the last AddCell and after any RemoveCell, because Cell.Init reads its links
 * from this grid. Draw walks the outside of the body vertex by vertex, averaging each vertex as
 * placed by the cells sharing it, fills that polygon with brush, and draws every cell on top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace CellularSoftBody
{
    class Organism
    {
        private const double PI = Math.PI;
        private const double PIhalf = 0.5 * PI;
        private const double PIquarter = 0.25 * PI;
        private const double PI3quarter = 0.75 * PI;
        private const double PIthird = (1.0 / 3.0) * PI;
        private const double PIsixth = (1.0 / 6.0) * PI;
        private const double PI2third = (2.0 / 3.0) * PI;
        private const double PIdouble = 2 * PI;

        /// <summary>
        /// Grid bounds; they equal Config.cellGridWidth and cellGridHeight, which Cell.Init uses
        /// for its bounds checks.
        /// </summary>
        public const int cellArrayWidth = 50;
        public const int cellArrayHeight = 50;

        /// <summary>
        /// Fill colour for the outline polygon; white unless set.
        /// </summary>
        public Brush brush;

        /// <summary>
        /// cells gives lookup by (column, row); cellsList holds the same cells in insertion order
        /// for iteration.
        /// </summary>
        private Cell[,] cells;
        public List<Cell> cellsList;

        /// <summary>
        /// Adds the organism to Controller.organisms, so the controller ticks and draws it from
        /// then on.
        /// </summary>
        public Organism()
        {
            Controller.organisms.Add(this);
            cells = new Cell[cellArrayWidth, cellArrayHeight];
            cellsList = new List<Cell>();
            brush = Brushes.White;
        }

        // Add an existing ojbect, with cellsArrayWidth AND cellsArrayHeight defined above
        public void AddCell(int x, int y, Cell cell)
        {
            // Stores the cell and gives it its coordinates; neighbour links stay stale until Init.
            // x and y must lie inside the 50×50 grid.
            cells[x, y] = cell;
            cellsList.Add(cell);
            cell.ox = x;
            cell.oy = y;
        }

        public void RemoveCell(int x, int y)
        {
            // The cell leaves both the grid and the list, and ox and oy return to 0. The remaining
            // cells keep their links to it until Init runs.
            Cell c = cells[x, y];
            cells[x, y] = null;
            cellsList.Remove(c);
            c.ox = 0;
            c.oy = 0;
        }

        public Cell GetCell(int x, int y)
        {
            // Returns null for an empty slot; indices outside the grid throw, which is why
            // Cell.Init checks bounds first.
            return cells[x, y];
        }

        

        // Tick all Cells
        public void PreTick()
        {
            foreach (Cell c in cellsList) { c.PreTick(); }
        }

        // Tick all Cells
        public void Tick()
        {
            foreach (Cell c in cellsList) { c.Tick(); }
        }

        // Draw all Cells
        public void Draw(Graphics g)
        {
            // Finds the starting cell by scanning row 0 left to right, then row 1, and so on,
            // which yields the first cell of the topmost occupied row. That cell has nothing to
            // its left or in the row above, so its vertex 1 lies on the outline. An empty grid
            // sets breaker, and nothing is drawn.
            Cell firstCell = null;
            int cx = 0;
            int cy = 0;
            bool breaker = false;
            while (firstCell == null && !breaker)
            {
                if (cells[cx, cy] != null)
                {
                    firstCell = cells[cx, cy];
                }
                else if (cx < cellArrayWidth - 1)
                {
                    cx++;
                }
                else if (cy < cellArrayHeight - 1)
                {
                    cx = 0;
                    cy++;
                }
                else
                {
                    breaker = true;
                }
            }
            if (!breaker)
            {
                // i names the vertex being emitted on outlineCell. Vertex k lies between slots
                // n(k−1) and n(k), so vertex 1 is between n6 and n1, vertex 2 between n1 and n2,
                // and so on up to vertex 6 between n5 and n6.
                int i = 1;
                Cell outlineCell = firstCell;
                bool isFirst = true;
                bool broken = false;
                List<PointF> points = new List<PointF>();

                // Trace for two cells, A with B in n4: emit A1, A2, A3, then hop to B and emit B2
                // (A's vertex 4), B3, B4, B5, B6. Hop back and emit A5 (B's vertex 1), A6, and A1
                // again. That gives the ten distinct vertices of the two joined hexagons.
                while (!broken)
                {
                    // The walk stops once it is back at the first cell's vertex 1. That iteration
                    // still adds its point, so the first vertex appears at both ends of the list.
                    if (outlineCell == firstCell && i == 1 && !isFirst)
                    {
                        broken = true;
                    }
                    isFirst = false;
                    double midPX = 0.0;
                    double midPY = 0.0;
                    switch (i)
                    {
                        case 1:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                // Each case places the vertex at radius from the cell centre, in a
                                // fixed direction relative to dir. It then averages that point
                                // with the same vertex as placed by each neighbour that shares it;
                                // cs counts the contributors, from 1 to 3.
                                midPX = cell.x + (Math.Cos((cell.dir + 2.617993877991494)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir + 2.617993877991494)) * cell.radius);
                                if (cell.n6 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n6.x + (Math.Cos((cell.n6.dir - PIhalf)) * cell.n6.radius));
                                    midPY += (cell.n6.y + (Math.Sin((cell.n6.dir - PIhalf)) * cell.n6.radius));
                                }
                                if (cell.n1 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n1.x + (Math.Cos((cell.n1.dir + PIsixth)) * cell.n1.radius));
                                    midPY += (cell.n1.y + (Math.Sin((cell.n1.dir + PIsixth)) * cell.n1.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // Choosing the next vertex: vertex 2 of this cell is vertex 6 of
                                // n2. If n2 exists, the walk hops onto n2 and continues from that
                                // same vertex under n2's numbering; otherwise it moves on to this
                                // cell's vertex 2. Every case checks the neighbour beyond the next
                                // vertex in the same way, which keeps the walk on the outermost
                                // cells.
                                if (cell.n2 != null)
                                {
                                    outlineCell = cell.n2;
                                    i = 6;
                                }
                                else
                                {
                                    i = 2;
                                }
                                break;
                            }

                        case 2:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                midPX = cell.x + (Math.Cos((cell.dir - 2.617993877991494)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir - 2.617993877991494)) * cell.radius);
                                if (cell.n1 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n1.x + (Math.Cos((cell.n1.dir - PIsixth)) * cell.n1.radius));
                                    midPY += (cell.n1.y + (Math.Sin((cell.n1.dir - PIsixth)) * cell.n1.radius));
                                }
                                if (cell.n2 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n2.x + (Math.Cos((cell.n2.dir + PIhalf)) * cell.n2.radius));
                                    midPY += (cell.n2.y + (Math.Sin((cell.n2.dir + PIhalf)) * cell.n2.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // This cell's vertex 3 is n3's vertex 1.
                                if (cell.n3 != null)
                                {
                                    outlineCell = cell.n3;
                                    i = 1;
                                }
                                else
                                {
                                    i = 3;
                                }
                                break;
                            }

                        case 3:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                midPX = cell.x + (Math.Cos((cell.dir - PIhalf)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir - PIhalf)) * cell.radius);
                                if (cell.n2 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n2.x + (Math.Cos((cell.n2.dir + PIsixth)) * cell.n2.radius));
                                    midPY += (cell.n2.y + (Math.Sin((cell.n2.dir + PIsixth)) * cell.n2.radius));
                                }
                                if (cell.n3 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n3.x + (Math.Cos((cell.n3.dir + 2.617993877991494)) * cell.n3.radius));
                                    midPY += (cell.n3.y + (Math.Sin((cell.n3.dir + 2.617993877991494)) * cell.n3.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // This cell's vertex 4 is n4's vertex 2.
                                if (cell.n4 != null)
                                {
                                    outlineCell = cell.n4;
                                    i = 2;
                                }
                                else
                                {
                                    i = 4;
                                }
                                break;
                            }

                        case 4:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                midPX = cell.x + (Math.Cos((cell.dir - PIsixth)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir - PIsixth)) * cell.radius);
                                if (cell.n3 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n3.x + (Math.Cos((cell.n3.dir + PIhalf)) * cell.n3.radius));
                                    midPY += (cell.n3.y + (Math.Sin((cell.n3.dir + PIhalf)) * cell.n3.radius));
                                }
                                if (cell.n4 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n4.x + (Math.Cos((cell.n4.dir - 2.617993877991494)) * cell.n4.radius));
                                    midPY += (cell.n4.y + (Math.Sin((cell.n4.dir - 2.617993877991494)) * cell.n4.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // This cell's vertex 5 is n5's vertex 3.
                                if (cell.n5 != null)
                                {
                                    outlineCell = cell.n5;
                                    i = 3;
                                }
                                else
                                {
                                    i = 5;
                                }
                                break;
                            }

                        case 5:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                midPX = cell.x + (Math.Cos((cell.dir + PIsixth)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir + PIsixth)) * cell.radius);
                                if (cell.n4 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n4.x + (Math.Cos((cell.n4.dir + 2.617993877991494)) * cell.n4.radius));
                                    midPY += (cell.n4.y + (Math.Sin((cell.n4.dir + 2.617993877991494)) * cell.n4.radius));
                                }
                                if (cell.n5 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n5.x + (Math.Cos((cell.n5.dir - PIhalf)) * cell.n5.radius));
                                    midPY += (cell.n5.y + (Math.Sin((cell.n5.dir - PIhalf)) * cell.n5.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // This cell's vertex 6 is n6's vertex 4.
                                if (cell.n6 != null)
                                {
                                    outlineCell = cell.n6;
                                    i = 4;
                                }
                                else
                                {
                                    i = 6;
                                }
                                break;
                            }

                        case 6:
                            {
                                Cell cell = outlineCell;
                                double cs = 1.0;
                                midPX = cell.x + (Math.Cos((cell.dir + PIhalf)) * cell.radius);
                                midPY = cell.y + (Math.Sin((cell.dir + PIhalf)) * cell.radius);
                                if (cell.n5 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n5.x + (Math.Cos((cell.n5.dir - 2.617993877991494)) * cell.n5.radius));
                                    midPY += (cell.n5.y + (Math.Sin((cell.n5.dir - 2.617993877991494)) * cell.n5.radius));
                                }
                                if (cell.n6 != null)
                                {
                                    cs += 1.0;
                                    midPX += (cell.n6.x + (Math.Cos((cell.n6.dir - PIsixth)) * cell.n6.radius));
                                    midPY += (cell.n6.y + (Math.Sin((cell.n6.dir - PIsixth)) * cell.n6.radius));
                                }
                                midPX /= cs;
                                midPY /= cs;
                                // This cell's vertex 1 is n1's vertex 5, so a hop here can lead
                                // back to the starting cell in state 1 and end the walk.
                                if (cell.n1 != null)
                                {
                                    outlineCell = cell.n1;
                                    i = 5;
                                }
                                else
                                {
                                    i = 1;
                                }
                                break;
                            }
                        default:
                            break;

                    }

                    points.Add(new PointF((float)midPX, (float)midPY));

                }

                // Only the connected piece that contains the first cell is outlined; the loop
                // below still draws every cell's bonds and circle.
                g.FillPolygon(brush, points.ToArray(), FillMode.Winding);

                foreach (Cell c in cellsList) { c.Draw(g); }
            }
        }

        // Initialize Organism
        public void Init()
        {
            // Must run after every change to the grid, since each Cell.Init rebuilds that cell's
            // links, surface count and friction from it.
            foreach (Cell c in cellsList) { c.Init(); }
        }
    }
}
