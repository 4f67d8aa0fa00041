namespace CYLEZO.ClientService
{
    /// <summary>
    /// Typed wrapper of the InstanceContext that receives the callbacks of a duplex proxy.
    /// </summary>
    public class InstanceContext<T>
    {
        public InstanceContext(T implementation)
        {
            Context = new System.ServiceModel.InstanceContext(implementation);
        }

        public System.ServiceModel.InstanceContext Context { get; private set; }
    }
}
