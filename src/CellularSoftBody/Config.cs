/*
 * Compile-time constants shared by the simulation: canvas size in pixels, organism grid bounds,
 * per-tick force and friction factors, and the steering impulse strength.
 */
namespace CellularSoftBody
{
    class Config
    {
        public const int WIDTH = 1600;
        public const int HEIGHT = 900;

        public const int cellGridWidth = 50;
        public const int cellGridHeight = 50;
        
        public const double translationForce = 0.002;
        public const double translationFriction = 0.002;

        public const double rotationForce = 0.0001;
        public const double rotationFriction = 0.001;

        public const double gravity = 0.00;

        public const bool debug = true;
        public const bool drawSkeleton = true;

        public const double tempSpeed = 0.005;
    }
}
