/*
 * Passes any engine object to Object.Destroy and does nothing else.
 */
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }
    }
}
