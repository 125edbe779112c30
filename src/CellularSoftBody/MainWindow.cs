/*
 * Hosts a black panel sized to the configured simulation area and, once the window is first shown,
 * hands that panel to Controller for drawing and then starts the simulation. Key presses and
 * releases pass through the form into Controller's static flags for up, left and right. Closing
 * the window clears Controller.running.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CellularSoftBody
{
    class MainWindow : Form
    {
        // Canvas that GEngine draws on
        private Panel canvas;

        public MainWindow()
        {
            Text = "CellularSoftBody";
            canvas = new Panel();
            canvas.Size = new Size(Config.WIDTH, Config.HEIGHT);
            canvas.BackColor = Color.Black;
            Controls.Add(canvas);
            // Sizing the client area from the panel makes the visible area match the canvas
            // exactly, not counting the borders.
            ClientSize = canvas.Size;
            // The form sees key events before the focused child control, so steering works even
            // when the panel has focus.
            KeyPreview = true;

            Shown += MainWindow_Shown;
            FormClosing += MainWindow_FormClosing;
            KeyDown += MainWindow_KeyDown;
            KeyUp += MainWindow_KeyUp;
        }

        // Start drawing and simulation once the window is shown
        private void MainWindow_Shown(object sender, EventArgs e)
        {
            // This runs on Shown rather than in the constructor, so the panel is already on
            // screen; graphics start before the simulation.
            Controller.StartGraphics(canvas);
            Controller.StartSimulation();
        }

        // Both threads leave their loops
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            Controller.running = false;
        }

        // Arrow keys steer the blue organism
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, true);
        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, false);
        }

        /// <summary>
        /// Any key other than Up, Left or Right is ignored. Releasing a key sets the same flag back
        /// to false, so a flag stays true only while its key is held.
        /// </summary>
        private void SetKey(Keys key, bool down)
        {
            if (key == Keys.Up)
            {
                Controller.keyUp = down;
            }
            else if (key == Keys.Left)
            {
                Controller.keyLeft = down;
            }
            else if (key == Keys.Right)
            {
                Controller.keyRight = down;
            }
        }
    }
}
