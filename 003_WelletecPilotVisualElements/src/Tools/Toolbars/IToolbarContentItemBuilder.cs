namespace Welletec.Pilot.VisualElements.Tools.Toolbars
{
    /// <summary>
    /// Строитель элемента представления всплывающей подсказки инструмента панели инструментов "Контент" - контента
    /// </summary>
    public interface IToolbarContentItemBuilder
    {
		/// <summary>
		/// Builder methods return the builder, so calls can be chained.
		/// </summary>
		IToolbarContentItemBuilder WithHeader(object header);
		IToolbarContentItemBuilder WithAutomationId(string automationId);
    }
}
