namespace evritra.mivenor.service.framework.smartdevice
{
    public interface IMessageHandler
    {
        string HandlerID { get; }

        void Do(string tag, object content);
    }

    public interface IMessageHandlerList
    {
        void Notity(string tag, object content);
    }

    public interface IObserverList<T>
    {
        void Add(T observer);

        void Remove(T observer);
    }
}
