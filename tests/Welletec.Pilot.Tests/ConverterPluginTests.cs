/*
 * Checks the plug-in's side of the PDM host. AppProviderWrapper turns a host call's success flag
 * and out results into a return value, or into an exception carrying the host's last error.
 * ReferenceBook and the name dictionaries turn PDM list options and Russian names into Pilot
 * reference books and English or Latin names. The host is scripted with PdmHost, a DispatchProxy
 * that logs each call's name and answers it from a dictionary. An answer sets an out parameter by
 * writing into the args array at that parameter's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// 084's Converter, the PDM plug-in exporting into Pilot: it reaches the PDM host through
    /// AppProviderWrapper (the host's success flags and out results turned into return values and
    /// exceptions), and turns the options of the PDM's list attributes into reference books.
    /// </summary>
    public class ConverterPluginTests
    {
        /// <summary>The PDM host's side of an interface: each call answered by its name.</summary>
        public class PdmHost : DispatchProxy
        {
            /// <summary>
            /// Keyed by method name only, so overloads share one answer. A call with no entry
            /// throws KeyNotFoundException.
            /// </summary>
            public Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
            public List<string> Calls = new List<string>();

            /// <summary>
            /// Creates the proxy with DispatchProxy and casts it through object to reach its
            /// fields. A test passes its own calls list to see which methods were called and in
            /// what order.
            /// </summary>
            public static T Create<T>(Dictionary<string, Func<object[], object>> answers, List<string> calls = null)
            {
                var proxy = Create<T, PdmHost>();
                var host = (PdmHost)(object)proxy;
                host.Answers = answers;
                host.Calls = calls ?? new List<string>();
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // The name is logged before the answer runs, so a call with no answer is still
                // logged.
                Calls.Add(method.Name);
                return Answers[method.Name](args);
            }
        }

        /// <summary>
        /// SelectObject always reports failure, and GetLastError gives "provider error". The parts
        /// a test does not script are empty proxies that throw on any call.
        /// </summary>
        private static IPluginAppProvider Host(IPluginAppMain main, IPluginAppWorkFlow workFlow = null) =>
            PdmHost.Create<IPluginAppProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetAppMain"] = _ => main,
                ["GetAppWorkFlow"] = _ => workFlow ?? PdmHost.Create<IPluginAppWorkFlow>(new Dictionary<string, Func<object[], object>>()),
                ["GetAppCache"] = _ => PdmHost.Create<IPluginAppCache>(new Dictionary<string, Func<object[], object>>()),
                ["GetAppConfigurator"] = _ => PdmHost.Create<IPluginAppConfigurator>(new Dictionary<string, Func<object[], object>>()),
                ["SelectObject"] = _ => false,
                ["GetLastError"] = _ => "provider error",
            });

        [Fact]
        public void The_plugin_reaches_the_host_through_its_wrappers_and_gets_the_hosts_results()
        {
            var found = PdmHost.Create<IPluginDataSet>(new Dictionary<string, Func<object[], object>>());
            var calls = new List<string>();
            // CheckOut writes 42 into its out slot, args[4]. FindObjects checks that it gets 42
            // and "Деталь" as its first two arguments and returns found through args[8]. Every
            // call answers true for success.
            var main = PdmHost.Create<IPluginAppMain>(new Dictionary<string, Func<object[], object>>
            {
                ["CheckOut"] = a => { a[4] = 42; return true; },
                ["FindObjects"] = a => { Assert.Equal(42, a[0]); Assert.Equal("Деталь", a[1]); a[8] = found; return true; },
                ["CheckIn"] = a => true,
            }, calls);
            var workFlow = PdmHost.Create<IPluginAppWorkFlow>(new Dictionary<string, Func<object[], object>>
            {
                ["GetVariable"] = a => { a[2] = (string)a[1] == "date" ? (object)new DateTime(2026, 1, 2) : "v"; return true; },
            });

            IAppProvider provider = new AppProviderWrapper(Host(main, workFlow));
            var checkout = provider.AppMain.CheckOut("Сборка", "A-1", "1", 0);
            var result = provider.AppMain.FindObjects(checkout, "Деталь", "", "", "", "", "", "");
            provider.AppMain.CheckIn(checkout);
            provider.AppWorkFlow.GetVariable(7, "date", out DateTime date);
            provider.AppWorkFlow.GetVariable(7, "text", out string text);

            Assert.Equal(42, checkout);
            Assert.Same(found, result);
            // Only main's calls are logged here. The wrapper makes no GetLastError call while
            // every answer succeeds.
            Assert.Equal(new[] { "CheckOut", "FindObjects", "CheckIn" }, calls);
            Assert.Equal(new DateTime(2026, 1, 2), date);
            Assert.Equal("v", text);
        }

        [Fact]
        public void A_call_the_host_refuses_throws_with_the_hosts_last_error_and_gives_no_result()
        {
            var main = PdmHost.Create<IPluginAppMain>(new Dictionary<string, Func<object[], object>>
            {
                ["GetInfoAboutType"] = a => { a[2] = null; return false; },
                ["GetLastError"] = _ => "Тип не найден",
            });
            var provider = new AppProviderWrapper(Host(main));

            var error = Assert.Throws<Exception>(() => provider.AppMain.GetInfoAboutType("Нет", 0));
            Assert.Equal("Тип не найден", error.Message);
            // SelectObject's failure message comes from the provider's GetLastError, not from
            // AppMain's.
            var selection = Assert.Throws<Exception>(() => provider.SelectObject(5));
            Assert.Equal("provider error", selection.Message);
        }

        [Fact]
        public void List_attribute_options_become_an_object_reference_or_a_value_list()
        {
            var book = new ReferenceBook();
            var attribute = new MAttribute { Name = "material" };
            var type = new MType { Name = "part" };

            // A header line names the editor, "Тип=" names the object type even with a space after
            // '=', and "Ключевой атрибут=" names the key attribute. This makes an Object reference
            // with no values.
            book.AddReferenceBookItem(attribute, type, "Справочник ComboBox\nТип= Материал\nКлючевой атрибут=Марка", false);
            // Lines without a header become the values of an Enum with a Dialog editor. This call,
            // the one passing true, is expected to give an editable item.
            book.AddReferenceBookItem(attribute, type, "Сталь\nЧугун", true);

            var reference = book.ReferenceBookItems.First();
            Assert.Equal(ReferenceBookKind.Object, reference.Kind);
            Assert.Equal(ReferenceBookAttrEditorType.ComboBox, reference.EditorType);
            Assert.Equal("Материал", reference.ObjectTypeName);
            Assert.Equal("Марка", reference.OldKeyAttribute);
            Assert.Empty(reference.Values);

            var list = book.ReferenceBookItems.Last();
            Assert.Equal(ReferenceBookKind.Enum, list.Kind);
            Assert.Equal(ReferenceBookAttrEditorType.Dialog, list.EditorType);
            Assert.Equal(new[] { "Сталь", "Чугун" }, list.Values);
            Assert.Equal(string.Empty, list.ObjectTypeName);
            Assert.True(list.IsEditable);
        }

        [Fact]
        public void A_pdm_name_gets_its_fixed_english_name_or_else_is_written_in_latin_letters()
        {
            // The fixed names come first: "#История файла" keeps its '#' as "#File_history". Names
            // with no fixed entry are written letter by letter, keeping case, spaces, hyphens and
            // digits, with ё written as e.
            var types = new TypesDictionary();
            var attributes = new AttrsDictionary();

            Assert.Equal("#File_history", types.GetValue("#История файла"));
            Assert.Equal("Document_code", attributes.GetValue("Обозначение документа"));
            Assert.Equal("Chertezh Shchita-2", types.GetValue("Чертёж Щита-2"));
        }
    }
}
