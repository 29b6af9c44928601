// Stand-in for the Eto.Forms platform, which inside Rhino is the host's: no platform package is
// served here. It registers one generic handler for each control that AgreementDialog makes; a
// handler keeps the values set on it and does nothing else, so no window is drawn. Events are
// raised as a platform raises them, through the control's callback.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Eto.Forms;

namespace Stubs
{
    public class EtoPlatform : Eto.Platform
    {
        public override string ID => "stand-in";

        public EtoPlatform()
        {
            Add(Handler.Create<Dialog.IHandler>);
            Add(Handler.Create<Button.IHandler>);
            Add(Handler.Create<TextArea.IHandler>);
            Add(Handler.Create<CheckBox.IHandler>);
            Add(Handler.Create<TableLayout.IHandler>);
        }

        private class Handler : RealProxy
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            private Handler(Type type) : base(type)
            {
            }

            internal static T Create<T>()
            {
                return (T)new Handler(typeof(T)).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                MethodInfo method = (MethodInfo)call.MethodBase;
                object result = null;
                if (method.Name.StartsWith("set_"))
                    values[method.Name.Substring(4)] = call.GetArg(call.ArgCount - 1);
                else if (!(method.Name.StartsWith("get_") && values.TryGetValue(method.Name.Substring(4), out result))
                    && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                    result = Activator.CreateInstance(method.ReturnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
