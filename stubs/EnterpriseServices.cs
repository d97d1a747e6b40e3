// Stand-in for COM+ object pooling (System.EnterpriseServices), which is not on these machines. A class
// derived from ServicedComponent and marked [ObjectPooling] is pooled within this process: each `new`
// hands out a proxy to a free pooled object, else to a new one while fewer than MaxPoolSize exist, else
// waits until one is given back; Dispose() gives it back when CanBePooled() is true and drops it otherwise.
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Runtime.Serialization;
using System.Threading;

namespace System.EnterpriseServices
{
    public abstract class ServicedComponent : ContextBoundObject, IDisposable
    {
        protected internal virtual bool CanBePooled()
        {
            return false;
        }

        public void Dispose()
        {
            ObjectPoolingAttribute.GiveBack(this, CanBePooled());
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ObjectPoolingAttribute : ProxyAttribute
    {
        private static readonly Dictionary<Type, Stack<ServicedComponent>> free = new Dictionary<Type, Stack<ServicedComponent>>();
        private static readonly Dictionary<Type, int> created = new Dictionary<Type, int>();

        public int MinPoolSize { get; set; }

        public int MaxPoolSize { get; set; }

        public override MarshalByRefObject CreateInstance(Type serverType)
        {
            ServicedComponent component = null;
            lock (free)
            {
                Stack<ServicedComponent> pool;
                if (!free.TryGetValue(serverType, out pool))
                {
                    pool = new Stack<ServicedComponent>();
                    free.Add(serverType, pool);
                    created.Add(serverType, 0);
                }
                while (pool.Count == 0 && created[serverType] >= MaxPoolSize)
                {
                    Monitor.Wait(free);
                }
                if (pool.Count > 0)
                {
                    component = pool.Pop();
                }
                else
                {
                    created[serverType]++;
                }
            }
            if (component == null)
            {
                // Allocating without `new` keeps this attribute from being asked again for the object.
                component = (ServicedComponent)FormatterServices.GetUninitializedObject(serverType);
                serverType.GetConstructor(Type.EmptyTypes).Invoke(component, null);
            }
            return (MarshalByRefObject)new PooledProxy(serverType, component).GetTransparentProxy();
        }

        internal static void GiveBack(ServicedComponent component, bool keep)
        {
            lock (free)
            {
                if (keep)
                {
                    free[component.GetType()].Push(component);
                }
                else
                {
                    created[component.GetType()]--;
                }
                Monitor.PulseAll(free);
            }
        }

        private class PooledProxy : RealProxy
        {
            private readonly ServicedComponent component;

            public PooledProxy(Type serverType, ServicedComponent component) : base(serverType)
            {
                this.component = component;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IConstructionCallMessage construction = msg as IConstructionCallMessage;
                if (construction != null)
                {
                    // The pooled object is already built; the construction call only hands out this proxy.
                    return EnterpriseServicesHelper.CreateConstructionReturnMessage(construction, (MarshalByRefObject)GetTransparentProxy());
                }
                return RemotingServices.ExecuteMessage(component, (IMethodCallMessage)msg);
            }
        }
    }
}
