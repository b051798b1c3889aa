/*
 * Declares an entry point and an instance method, both with empty bodies.
 */
namespace VALTERO.SAP.MiddleWare
{
    public class Program
    {
        public static void Main(string[] args)
        {
        }

        public void Test()
        {

        }


    }
}
