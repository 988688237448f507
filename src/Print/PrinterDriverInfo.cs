/*
 * Declares an IDSResource subclass that adds no members, with an empty constructor.
 */
namespace iPrint.Common.Print
{
    public class PrinterDriverInfo : IDSResource
    {
        public PrinterDriverInfo()
        {

        }
    }
}
