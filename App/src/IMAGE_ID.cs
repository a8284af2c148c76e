namespace solnevo
{
    /// <summary>
    /// Keys of ResourceMap.Images used by the windows (the RES_URI value of the image).
    /// </summary>
    public struct IMAGE_ID
    {
        public const int QUESTION = RES_URI.QUESTION_PNG;
    }
}
