// Stand-in for the pendant framework's base: the site marker, an in-process message bus by category (the
// reflector) and the error helpers.
namespace DRAVEVIO.Robotics.Taf.Base
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    public interface ITafSite
    {
    }

    public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage message);

    public class TafReflectionMessage
    {
        public TafReflectionMessage(string category, string message, object sender)
        {
            Category = category;
            Message = message;
            Sender = sender;
        }

        public string Category { get; }

        public string Message { get; }

        public object Sender { get; }

        public object Data { get; set; }
    }

    public static class TafReflector
    {
        private static readonly Dictionary<string, TafReflectorEventHandler> _handlers = new Dictionary<string, TafReflectorEventHandler>();

        public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, string category)
        {
            lock (_handlers)
            {
                TafReflectorEventHandler handlers;
                _handlers.TryGetValue(category, out handlers);
                _handlers[category] = handlers + handler;
            }
        }

        public static void UnsubscribeCategory(object subscriber, TafReflectorEventHandler handler, string category)
        {
            lock (_handlers)
            {
                TafReflectorEventHandler handlers;
                if (_handlers.TryGetValue(category, out handlers))
                {
                    _handlers[category] = handlers - handler;
                }
            }
        }

        public static void SendTafReflectorMessage(TafReflectionMessage message)
        {
            TafReflectorEventHandler handlers;
            lock (_handlers)
            {
                _handlers.TryGetValue(message.Category, out handlers);
            }
            handlers?.Invoke(message.Sender, message);
        }
    }

    public static class ExceptionHelp
    {
        public static void GenerateException(object sender, string method, Exception ex)
        {
            throw new GeneralException(method + ": " + ex.Message, ex);
        }

        public static void ReThrowException(object sender, string method, Exception ex)
        {
            throw ex;
        }

        public static void HandleException(object sender, string method, Exception ex)
        {
            GTPUMessageBox.Show(sender as Control, null, ex.Message, method, MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
    }
}
