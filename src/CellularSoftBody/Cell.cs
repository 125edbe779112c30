/*
 * Simulates one cell of a soft body. PreTick reads the current positions of the cell's six
 * hexagonal-grid neighbours and of every other cell, and turns spring, collision and friction
 * effects into velocity and orientation. Tick then moves the cell by that velocity. Init must run
 * first, and again whenever the owning organism's grid changes, because it resolves the neighbour
 * slots n1–n6 from the grid coordinates ox, oy and sets the friction multipliers PreTick uses. A
 * cell stretched too far from any neighbour marks itself seperate and queues itself in
 * Controller.cellsToRemove to be split off.
 */
using System;
using System.Drawing;

namespace CellularSoftBody
{
    class Cell
    {
        private const double PI = Math.PI;
        private const double PIhalf = 0.5 * PI;
        private const double PIquarter = 0.25 * PI;
        private const double PI3quarter = 0.75 * PI;
        private const double PIthird = (1.0 / 3.0) * PI;
        private const double PI2third = (2.0 / 3.0) * PI;
        private const double PIdouble = 2 * PI;
        private const double PIsixth = (1.0 / 6.0) * PI;

        /// <summary>
        /// Position in canvas pixels; xv and yv are the per-tick displacement that Tick adds to it.
        /// </summary>
        public double x;
        public double y;
        public double xv;
        public double yv;

        /// <summary>
        /// Sum of the per-neighbour orientation votes gathered in PreTick; its angle becomes dir
        /// when the cell has any neighbour.
        /// </summary>
        double uvectx = 0;
        double uvecty = 0;

        /// <summary>
        /// Orientation in radians. For a connected cell it is the direction the n4 slot faces, as
        /// implied by the neighbours' positions. dirv is its per-tick change; it turns the cell
        /// only while the cell has no neighbours, because a connected cell resets it every PreTick.
        /// </summary>
        public double dir;
        public double dirv;

        /// <summary>
        /// size is both the rest spacing to a neighbour and the collision diameter; radius, half of
        /// it, is how far from the centre Organism.Draw places outline vertices.
        /// </summary>
        public double size;
        public double radius;

        /// <summary>
        /// Grid coordinates inside the owning organism, written by Organism.AddCell and read by
        /// Init to find neighbours.
        /// </summary>
        public int ox;
        public int oy;

        public Organism o;

        /// <summary>
        /// Counts of filled and empty neighbour slots as of the last Init; they always sum to 6.
        /// </summary>
        public int neighbours = 0;
        public int surfaceArea = 0;

        /// <summary>
        /// Neighbour slots: n1 is column ox−1 and n4 is ox+1 in the same row, n2 and n3 lie in row
        /// oy−1, and n5 and n6 in row oy+1. Each bond is held by both ends in opposite slots
        /// (n1/n4, n2/n5, n3/n6).
        /// </summary>
        public Cell n1 = null;
        public Cell n2 = null;
        public Cell n3 = null;
        public Cell n4 = null;
        public Cell n5 = null;
        public Cell n6 = null;

        public Cell[] n;

        bool initialized = false;

        /// <summary>
        /// Set by PreTick when any bond is overstretched; Controller.Tick clears it after detaching
        /// the cell.
        /// </summary>
        public bool seperate = false;

        /// <summary>
        /// Per-tick velocity decay factors set by Init; they stay 0 until then, and PreTick throws
        /// before Init anyway.
        /// </summary>
        double translationFrictionMultiplier = 0;
        double rotationFrictionMultiplier = 0;

        /// <summary>
        /// Adds the cell to the global Controller.cells list, so that list must already exist. The
        /// cell belongs to no grid until Organism.AddCell and has no neighbours until Init.
        /// </summary>
        public Cell(double x, double y, double size, Organism o)
        {
            this.o = o;
            Controller.cells.Add(this);
            this.x = x;
            this.y = y;
            xv = 0;
            yv = 0;
            uvectx = 0;
            uvecty = 0;
            // Starting orientation is uniform in [−π, π); a connected cell overwrites it on its
            // first PreTick.
            dir = Controller.random.NextDouble() * PIdouble - Math.PI;
            dirv = 0;
            this.size = size;
            radius = size / 2;
            initialized = false;
            seperate = false;
            n = new Cell[6];
        }

        /// <summary>
        /// Computes this tick's changes from positions only and writes only velocities, so every
        /// cell's PreTick must finish before any cell's Tick; otherwise some cells would read
        /// neighbours that have already moved.
        /// </summary>
        public void PreTick()
        {
            // Neighbour slots and friction multipliers are valid only after Init.
            if (!initialized)
                throw new Exception("Error! Cell cannot execute Tick() before Init().");
            double diffx = 0;
            double diffy = 0;
            uvectx = 0;
            uvecty = 0;
            if (n1 != null)
            {
                Cell c = n1;
                double dist = DistanceTo(c);
                // A bond breaks when the centres are farther apart than this cell's size plus two
                // thirds of the neighbour's size; for two size-10 cells that limit is 16.67.
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                // Spring term. diff is the distance beyond the rest spacing (the mean of the two
                // sizes): positive when stretched, negative when compressed. The cell is pulled
                // along the unit vector to the neighbour by that amount. Two size-10 cells 12
                // apart give diff 2, which becomes 0.004 of velocity after scaling by
                // translationForce.
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                // Each neighbour votes for the direction the n4 slot should face: the bearing to
                // that neighbour plus a slot offset (PI for n1, 2π/3 for n2, π/3 for n3, 0 for n4,
                // −π/3 for n5, −2π/3 for n6). On an undistorted grid all votes agree. Summing unit
                // vectors averages the votes without a jump at ±π.
                double dirt = Math.Atan2(diffyt, diffxt) + PI;
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            // The remaining slots repeat the same break test, spring and vote, each with its own
            // angular offset.
            if (n2 != null)
            {
                Cell c = n2;
                double dist = DistanceTo(c);
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                double dirt = Math.Atan2(diffyt, diffxt) + PI2third;
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            if (n3 != null)
            {
                Cell c = n3;
                double dist = DistanceTo(c);
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                double dirt = Math.Atan2(diffyt, diffxt) + PIthird;
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            if (n4 != null)
            {
                Cell c = n4;
                double dist = DistanceTo(c);
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                double dirt = Math.Atan2(diffyt, diffxt);
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            if (n5 != null)
            {
                Cell c = n5;
                double dist = DistanceTo(c);
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                double dirt = Math.Atan2(diffyt, diffxt) - PIthird;
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            if (n6 != null)
            {
                Cell c = n6;
                double dist = DistanceTo(c);
                if (dist > ((size + (c.size * 2.0 / 3.0))))
                    seperate = true;
                double diff = dist - ((size + c.size) / 2);
                double diffxt = (c.x - x);
                double diffyt = (c.y - y);
                diffx += (diffxt / dist) * diff;
                diffy += (diffyt / dist) * diff;
                double dirt = Math.Atan2(diffyt, diffxt) - PI2third;
                uvectx += Math.Cos(dirt);
                uvecty += Math.Sin(dirt);
            }

            // Collision pass over every cell in the simulation, including other organisms and this
            // cell's own neighbours; its cost grows with the square of the cell count.
            foreach (Cell c in Controller.cells)
            {
                if (c != this)
                {
                    double tmpx = x - c.x;
                    double tmpy = y - c.y;
                    double distsq = (tmpx * tmpx) + (tmpy * tmpy);
                    double minDist = (size + c.size) / 2;
                    // Only overlapping pairs respond. Here dist is below the mean size, so diff is
                    // negative and the cell is pushed away from c by the overlap; size-10 cells 8
                    // apart push this cell 2 units away. Bonded neighbours at exactly rest spacing
                    // are not counted.
                    if (distsq < (minDist * minDist))
                    {
                        double dist = Math.Sqrt(distsq);
                        double diff = dist - minDist;
                        double diffxt = (c.x - x);
                        double diffyt = (c.y - y);
                        diffx += (diffxt / dist) * diff;
                        diffy += (diffyt / dist) * diff;
                        // Contact with another organism passes spin to c. The vector built from
                        // the perpendicular of the contact line has length |xv·Δy − yv·Δx| / |Δ|,
                        // which is the part of this cell's velocity across the contact line. Its
                        // sign depends on which side of the contact bearing the velocity points.
                        // That amount plus this cell's dirv, times 0.0001, is subtracted from
                        // c.dirv.
                        if(c.o != o)
                        {
                            double perpy = -diffyt;
                            double perpx = diffxt;
                            double scale = (xv * perpy + yv * perpx)/(perpy * perpy + perpx * perpx);
                            double scalex = perpy * scale;
                            double scaley = perpx * scale;
                            double dirt = Math.Atan2(diffyt, diffxt);
                            double diffdir = Cell.bearingDiff(dirt, Math.Atan2(yv, xv));
                            c.dirv -= (dirv + (Math.Sign(diffdir) * Math.Sqrt((scalex * scalex) + (scaley * scaley))))*0.0001;
                        }
                    }
                }
            }

            // A connected cell takes its orientation entirely from the neighbour votes and loses
            // any spin; only an isolated cell keeps turning by inertia.
            if (neighbours > 0)
            {
                dir = Math.Atan2(uvecty, uvectx);
                dirv = 0;
            }
            else
            {
                // Inertia
                dir += dirv;

                // Air friction
                dirv *= rotationFrictionMultiplier;
            }

            // Forces
            xv += diffx * Config.translationForce;
            // Gravity adds a fixed amount to yv every tick, on top of the displacement sum scaled
            // by translationForce.
            yv += diffy * Config.translationForce + Config.gravity;

            // Air friction
            xv *= translationFrictionMultiplier;
            yv *= translationFrictionMultiplier;

            // At a wall, once the centre is within half a size of the edge, the velocity component
            // is forced to point back inward, plus 0.0001 so that a cell resting on the wall still
            // leaves it. The position itself is not clamped.
            if(x < (size/2))
            {
                xv = Math.Abs(xv)+0.0001;
            }
            else if(x >= (Config.WIDTH - (size / 2)))
            {
                xv = -Math.Abs(xv) - 0.0001;
            }
            if (y < (size / 2))
            {
                yv = Math.Abs(yv) + 0.0001;
            }
            else if (y >= (Config.HEIGHT - (size / 2)))
            {
                yv = -Math.Abs(yv) - 0.0001;
            }

            // The cell is queued again on every PreTick while seperate is set; Controller.Tick
            // clears the flag once the split is done.
            if(seperate)
            {
                Controller.cellsToRemove.Add(this);
            }
        }

        /// <summary>
        /// Applies the velocity from PreTick over one tick, so velocities are in pixels per tick.
        /// </summary>
        public void Tick()
        {
            x += xv;
            y += yv;
        }

        /// <summary>
        /// Each bond is drawn once, from the end that holds it in n1, n2 or n3, since the other end
        /// holds it in n4, n5 or n6. The circle is centred on the cell, with a diameter equal to
        /// radius (half of size).
        /// </summary>
        public void Draw(Graphics g)
        {
            if (n1 != null)
                g.DrawLine(Pens.White, (float)x, (float)y, (float)n1.x, (float)n1.y);
            if (n2 != null)
                g.DrawLine(Pens.White, (float)x, (float)y, (float)n2.x, (float)n2.y);
            if (n3 != null)
                g.DrawLine(Pens.White, (float)x, (float)y, (float)n3.x, (float)n3.y);
            g.DrawEllipse(Pens.White, (float)(x - (radius / 2)), (float)(y - (radius / 2)), (float)(radius), (float)(radius));
        }

        public double DistanceTo(Cell cell)
        {
            double dx = x - cell.x;
            double dy = y - cell.y;
            double distance = Math.Sqrt(dx * dx + dy * dy);
            return distance;
        }

        /// <summary>
        /// Signed shortest turn from bearing a to bearing b. d0 is a−b and d1 is b−a, each wrapped
        /// to [0, 2π) when both inputs are Atan2 results in [−π, π]. The smaller is returned,
        /// negated when it is d0. a = 0.1, b = 0 gives −0.1; a = 0, b = 0.1 gives 0.1; equal
        /// bearings give 0; opposite bearings give π.
        /// </summary>
        public static double bearingDiff(double a, double b)
        {
            double ra = a % PIdouble;
            double rb = b % PIdouble;
            double d0 = (ra + PIdouble - rb) % PIdouble;
            double d1 = (rb + PIdouble - ra) % PIdouble;
            if (d0 < d1)
                return -d0;
            return d1;
        }

        /// <summary>
        /// Rebuilds the neighbour slots from the organism grid using offset hexagonal rows. Odd
        /// rows sit half a cell to the right, so an odd row's upper and lower neighbours are at
        /// columns ox and ox+1, and an even row's at ox−1 and ox. Each lookup is bounds-checked
        /// before GetCell. For (0,1): n4 is (1,1), n2 is (0,0), n3 is (1,0), n5 is (1,2), n6 is
        /// (0,2), and n1 is absent at the edge.
        /// </summary>
        public void Init()
        {
            neighbours = 0;
            n1 = null;
            n2 = null;
            n3 = null;
            n4 = null;
            n5 = null;
            n6 = null;
            if (ox > 0 && o.GetCell(ox - 1, oy) != null)
            {
                neighbours++;
                n1 = o.GetCell(ox - 1, oy);
            }

            if (ox < (Config.cellGridWidth-1) && o.GetCell(ox + 1, oy) != null)
            {
                neighbours++;
                n4 = o.GetCell(ox + 1, oy);
            }

            if (oy % 2 == 1)
            {
                if (oy > 0 && o.GetCell(ox, oy - 1) != null)
                {
                    neighbours++;
                    n2 = o.GetCell(ox, oy - 1);
                }

                if (ox < (Config.cellGridWidth-1) && oy > 0 && o.GetCell(ox + 1, oy - 1) != null)
                {
                    neighbours++;
                    n3 = o.GetCell(ox + 1, oy - 1);
                }

                if (ox < (Config.cellGridWidth - 1) && oy < (Config.cellGridHeight - 1) && o.GetCell(ox + 1, oy + 1) != null)
                {
                    neighbours++;
                    n5 = o.GetCell(ox + 1, oy + 1);
                }

                if (oy < (Config.cellGridHeight - 1) && o.GetCell(ox, oy + 1) != null)
                {
                    neighbours++;
                    n6 = o.GetCell(ox, oy + 1);
                }
            }
            else
            {
                if (ox > 0 && oy > 0 && o.GetCell(ox - 1, oy - 1) != null)
                {
                    neighbours++;
                    n2 = o.GetCell(ox - 1, oy - 1);
                }

                if (oy > 0 && o.GetCell(ox, oy - 1) != null)
                {
                    neighbours++;
                    n3 = o.GetCell(ox, oy - 1);
                }

                if (oy < (Config.cellGridHeight - 1) && o.GetCell(ox, oy + 1) != null)
                {
                    neighbours++;
                    n5 = o.GetCell(ox, oy + 1);
                }

                if (ox > 0 && oy < (Config.cellGridHeight - 1) && o.GetCell(ox - 1, oy + 1) != null)
                {
                    neighbours++;
                    n6 = o.GetCell(ox - 1, oy + 1);
                }
            }
            surfaceArea = 6 - neighbours;
            initialized = true;

            // Empty slots count as exposed surface and add damping. With translationFriction
            // 0.002, a fully surrounded cell keeps 1 − 0.002·(6/6) = 0.998 of its velocity per
            // tick, and an isolated cell keeps 1 − 0.002·(12/6) = 0.996.
            translationFrictionMultiplier = 1 - (Config.translationFriction * ((surfaceArea + 6) / 6.0));
            rotationFrictionMultiplier = 1 - Config.rotationFriction;
        }

        public bool IsConnected(Cell c)
        {
            return false;
        }
    }
}
