/*
 * Holds the Billing namespace's long result codes as constants one to six, with NULLComponent as a
 * static field instead.
 */
namespace Welririx.Billing
{
    internal struct ResultCodesApplet
    {
        public const long NOTFOUNDControl = 1;
        public const long FAILEDOperation = 2;
        public const long FAILEDLoad = 3;
        public const long SystemExceptions = 4;
        public const long NOTFOUNDData = 5;

        public const long LineItemPendingStatesNotSetup = 6;
        public static long NULLComponent;
    }
}
