/*
 * Generic contract for writing one typed property value of an element into the index.
 */
using System;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex {
    public interface IIndexWriter<T> : IDisposable
    {
        void AddValue(Guid elementId, ModelSearchProperty searchProperty, T value, bool isEmpty);
    }
}
