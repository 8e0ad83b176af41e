using Microsoft.VisualBasic.Devices;

namespace WelneNor.My
{
    /// <summary>
    /// The project's My object, as Visual Basic provides it: Computer tells about the machine.
    /// </summary>
    internal static class MyProject
    {
        private static readonly Computer _Computer = new Computer();

        internal static Computer Computer
        {
            get
            {
                return _Computer;
            }
        }
    }
}
