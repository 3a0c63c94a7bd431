/*
 * Holds one page height and width in static fields shared across the whole process, so any code
 * can set and read them without an instance.
 */
namespace PrintReportSample
{
    public  static class TamanhoPagina
    {
         private static int m_height;
         private static int m_width;
        
        public static int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        
        public static int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
    }
}
