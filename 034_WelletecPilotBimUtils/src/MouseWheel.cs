namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A mouse wheel step over the scene: where the cursor stands and how many notches the wheel
    /// turned (the view passes the control's delta divided by the system's notch size).
    /// </summary>
    public class MouseWheel
    {
        public int MouseX { get; set; }
        public int MouseY { get; set; }
        public int Delta { get; set; }
    }
}
