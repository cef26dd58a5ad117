/*
 * A Module subclass that only passes its document to the base.
 */
namespace ResourceCore
{
    public class ModuleV3 : Module
    {
        internal ModuleV3(CIFDocument brewDocument) : base(brewDocument)
        {
        }
    }
}
