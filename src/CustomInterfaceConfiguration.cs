/*
 * Holds a single handshaking flag, which is set at construction and can be changed afterwards
 * through the virtual HandshakingActive property; Utilities.InitializeInterfaceConfiguration
 * creates the shared instance.
 */
namespace CYVIVEX.Interface.Module.Comos
{
    public class CustomInterfaceConfiguration : IInterfaceConfiguration
    {
        bool m_handshakingEnabled = true;

        public CustomInterfaceConfiguration(bool enableHandshaking)
        {
            m_handshakingEnabled = enableHandshaking;
        }

        public virtual bool HandshakingActive
        {
            get
            {
                return m_handshakingEnabled;
            }
            set
            {
                m_handshakingEnabled = value;
            }
        }
    }
}
