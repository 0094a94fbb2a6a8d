// Stand-in for System.AddIn.Pipeline.FrameworkElementAdapters (System.Windows.Presentation.dll,
// .NET Framework only). There a WPF element crosses an AppDomain boundary as an HWND-backed
// INativeHandleContract. Here plug-ins load into the client's own process, so the contract simply
// holds the element and hands the same element back on the other side.
using System.AddIn.Contract;
using System.Windows;

namespace System.AddIn.Pipeline
{
    public static class FrameworkElementAdapters
    {
        public static INativeHandleContract ViewToContractAdapter(FrameworkElement root)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            return new ElementContract(root);
        }

        public static FrameworkElement ContractToViewAdapter(INativeHandleContract nativeHandleContract)
        {
            if (nativeHandleContract == null)
                throw new ArgumentNullException(nameof(nativeHandleContract));
            if (nativeHandleContract is ElementContract contract)
                return contract.Element;
            throw new ArgumentException("The contract was not made by ViewToContractAdapter in this process.", nameof(nativeHandleContract));
        }

        private sealed class ElementContract : INativeHandleContract
        {
            public ElementContract(FrameworkElement element)
            {
                Element = element;
            }

            public FrameworkElement Element { get; }
        }
    }
}
