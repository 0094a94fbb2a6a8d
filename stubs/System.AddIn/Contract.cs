// Stand-in for System.AddIn.Contract.IContract and INativeHandleContract (System.AddIn, .NET
// Framework only). The plug-in objects pass a view across an add-in boundary as an
// INativeHandleContract; here plug-ins load into the client's own process and nothing calls a
// member of the contract, so the interfaces carry none.
namespace System.AddIn.Contract
{
    public interface IContract
    {
    }

    public interface INativeHandleContract : IContract
    {
    }
}
