using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles
{
    /// <summary>
    /// Расширения для интерфейса <see cref="IProjectItemsController"/> 
    /// </summary>
    public static class ProjectItemsControllerExtensions
    {
        /// <summary>
        /// Возвращает элемент проектной файловой системы по указанному пути.
        /// </summary>
        /// <param name="controller">Контроллер элементов проектной файловой системы.</param>
        /// <param name="path">Путь до элемента.</param>
        /// <returns>Возвращает найденный элемент или null.</returns>
        public static ProjectItem GetProjectItemByPath(this IProjectItemsController controller, string path)
        {
            // Backslash-separated; empty parts are dropped, so leading, trailing or doubled
            // separators do not change the lookup, e.g. "\a\\b\" gives ["a","b"].
            return controller.GetProjectItemByPath(path.Split(new[] {'\\'}, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
