/*
 * Base for module types: it keeps the CIFDocument passed at construction and declares two version
 * constants.
 */
namespace ResourceCore
{
    public class Module
    {
        public const uint ModuleVersion3 = 3;
        public const uint ModuleVersionCIF = 0;

        internal Module(CIFDocument brewDocument)
        {
            _brewDocument = brewDocument;
        }

        protected CIFDocument _brewDocument;
    }
}
