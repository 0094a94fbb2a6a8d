/*
 * Checks a set of attribute values for one object type against existing objects and reports which
 * values are already taken. A value gets its own ValueUniquenessChecker only if its attribute is
 * marked unique and the value is non-null and not a string containing '{'. These checks run
 * concurrently, and only results with at least one object id are collected. A background task
 * waits for all of them, then completes the single returned task with the collected results, as
 * canceled, or with a fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    class AttributesUniquenessChecker
    {
        private readonly INType _type;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly object _lock = new object();
        private List<ValueUniquenessChecker> _checkers  = new List<ValueUniquenessChecker>();

        public AttributesUniquenessChecker(INType type, IProjectionsRepository repository, IConnectionListener connectionListener)
        {
            _type = type;
            _repository = repository;
            _connectionListener = connectionListener;
        }
        public Task<AttributeUniquenessCheckingResults> CheckUniqueAsync(Dictionary<INAttribute, object> attributes, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<AttributeUniquenessCheckingResults>();
            // Null input is not an error: the returned task is already complete and holds an empty
            // result.
            if (attributes == null)
            {
                tcs.SetResult(new AttributeUniquenessCheckingResults());
                return tcs.Task;
            }
            // Example: {Code: "A-1" (unique), Name: "X" (not unique), Number: "{N}" (unique)}
            // keeps only Code.
            var uniqueAttributes = attributes.Where(a => a.Key.IsUnique() && !IsNotRegisteredNumerator(a.Value)).ToList();
            if (!uniqueAttributes.Any())
            {
                tcs.SetResult(new AttributeUniquenessCheckingResults());
                return tcs.Task;
            }

            var errorResults = new AttributeUniquenessCheckingResults();
            var tasks = new List<Task>();
            // The field is replaced on every call and cleared when that call's wait ends.
            _checkers = new List<ValueUniquenessChecker>();
            foreach (var attribute in uniqueAttributes)
            {
                // Null values are skipped. If every value is null, no task is added, WaitAll
                // returns at once and the result is empty.
                if (attribute.Value != null)
                {
                    var checker = new ValueUniquenessChecker(attribute.Key, attribute.Value, _type, _repository, _connectionListener);
                    _checkers.Add(checker);
                    var task = checker.CheckUniqueAsync(cancellationToken).
                        ContinueWith(
                            t =>
                            {
                                // Continuations can run at the same time on pool threads, and List
                                // is not thread-safe, so the adds are serialized.
                                lock (_lock)
                                {
                                    var result = t.Result;
                                    if (result.ObjectIds.Any())
                                    {
                                        errorResults.Results.Add(result);
                                    }
                                }
                            }
                            , cancellationToken);
                    tasks.Add(task);
                }
            }

            // The wait runs off the caller's thread, so the method returns the pending task
            // immediately.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Task.WaitAll(tasks.ToArray());
                    tcs.SetResult(errorResults);
                }
                catch (AggregateException ex)
                {
                    // Handle returns true for every inner exception, so nothing is rethrown here;
                    // whichever TrySet call runs first decides the task's final state.
                    ex.Handle(
                        x =>
                        {
                            // Cancellation turns the returned task Canceled; any other fault is
                            // passed on to the returned task as its exception.
                            if (x is OperationCanceledException)
                            {
                                tcs.TrySetCanceled();
                                return true;
                            }
                            tcs.TrySetException(x);
                            return true;
                        });
                }
                finally
                {
                    _checkers.Clear();
                }
            });
            return tcs.Task;
        }

        private bool IsNotRegisteredNumerator(object value)
        {
            var stringValue = value as string;
            return stringValue != null && stringValue.Contains('{');
        }
    }
}
