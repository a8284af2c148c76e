/*
 * Exposes a writer's done flag and boolean result, defaulting to true and false when a cast fails.
 */
namespace solnevo
{
    public static class MetaDataWriterExtension
    {
        public static bool done(this MetaDataWriter writer) => (writer is Worker worker) ? worker.Done : true;
        public static bool result(this MetaDataWriter writer) => (writer is Worker<bool> worker) ? worker.Result : false;
    }
}
