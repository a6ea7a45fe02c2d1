using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Client channel for the contract T at net.tcp://HOST:PORT/ followed by the contract's name,
    /// over a sessionful NetTcpBinding without security. The factory is released when the channel
    /// is closed or aborted.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            ObjectArrayKnownType.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
            ((ICommunicationObject)Channel).Closed += delegate { factory.Abort(); };
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType], so each operation's serializer is told about object[] here
    /// (object arrays travel in object slots). Both the client and the server apply it.
    /// </summary>
    public class ObjectArrayKnownType : DataContractSerializerOperationBehavior
    {
        public ObjectArrayKnownType(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArrayKnownType(operation));
            }
        }
    }
}
