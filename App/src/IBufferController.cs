namespace solnevo
{
    /// <summary>
    /// Marks a controller of the player's frame buffering (ClipBufferController).
    /// </summary>
    public interface IBufferController
    {
    }
}
