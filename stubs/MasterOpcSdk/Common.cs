// Stand-in for the OPC server's SDK (not on this machine): the interfaces between the server and
// a driver plug-in, with only the members the driver uses.
using System;
using InSAT.OPC;

namespace InSAT.MasterOpc.Common
{
    public enum FrameKind { IN, Input, chkInput, chkOutput, fkRequest, fkResponse }

    public interface ILogger
    {
        void AddMessage(string message);
        void AddFrame(byte[] frame, FrameKind kind, string text);
    }

    public interface IServices
    {
        ILogger Logger { get; }
    }

    public interface IProperty
    {
        object Value { get; }
    }

    public interface IProperties
    {
        /// <summary>The property of that name, or null.</summary>
        IProperty Find(string name);
    }

    public interface IOptions
    {
        string Kind { get; }
        IProperties Properties { get; }
    }

    public interface IElementOptions : IOptions { }

    public interface IItemCallback
    {
        TimeSpan SubscribePeriod { get; }
        void OnData(OpcValue value);
    }

    public interface IReadAnswer
    {
        void OnRead(OpcValue value);
        void OnRead(int hresult);
    }

    public interface IWriteAnswer
    {
        void OnWrite(int hresult);
    }

    public interface IHistoricAdviseAnswer
    {
        void OnRead(OpcValue[] values);
        void OnRead(int hresult);
    }

    public interface IHistorianReadAnswer
    {
        /// <summary>moreFollows: further portions of the same read will come.</summary>
        void OnRead(OpcValue[] values, bool moreFollows);
        void OnRead(int hresult);
    }

    public interface IHistoricAdvising
    {
        void Cancel();
        void Update();
    }

    public interface IDriverElement
    {
        IDriverElement AddChild(IElementOptions options, IItemCallback callback);
        void RemoveChild(IDriverElement element);
    }

    public interface IRuntimeElement
    {
        void Read(IReadAnswer reading);
        void Write(object value, IWriteAnswer writing);
        void OnChange();
    }

    public interface IHistoricRuntimeElement
    {
        IHistoricAdvising Advise(DateTime startTime, IHistoricAdviseAnswer answer);
        void Read(DateTime startTime, DateTime endTime, IHistorianReadAnswer reading);
    }

    /// <summary>The driver is the root element of the server's tree.</summary>
    public interface IDriver : IDriverElement { }

    public interface IDescriptionGenerator
    {
        string CreateDescription();
        string Description { get; }
    }

    public interface IDriverFactory
    {
        IServices Services { get; set; }
        IDriver CreateDriver();
        IDescriptionGenerator CreateGenerator();
    }
}
