/*
 * Exposes four sort-related lookups of the wrapped configurator as methods that return the data
 * set directly. Each forwards its arguments unchanged and passes the boolean result to ApiCheck.
 * It returns the out value only when that check passes; otherwise it throws an Exception carrying
 * the wrapped object's last error text.
 */
using System;

namespace Welletec.AppPlugin
{
   internal class AppConfiguratorWrapper : IAppConfigurator
   {
      private readonly IPluginAppConfigurator appConfigurator;

      public AppConfiguratorWrapper(IPluginAppConfigurator appConfigurator)
      {
         if (appConfigurator == null)
            throw new ArgumentNullException("appConfigurator");
         this.appConfigurator = appConfigurator;
      }

      /// <summary>
      /// Reads the error text immediately after the failing call, so no other call on the wrapped
      /// object runs in between; a true result returns with no effect.
      /// </summary>
      private void ApiCheck(bool res)
      {
         if (!res)
            throw new Exception(appConfigurator.GetLastError());
      }


      public IPluginDataSet GetSortCase(string stProfile, string stType, string stLink, int inIndex)
      {
         IPluginDataSet dataSet;
         ApiCheck(appConfigurator.GetSortCase(stProfile, stType, stLink, inIndex, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetSortTypes(int inIdCase)
      {
         IPluginDataSet dataSet;
         ApiCheck(appConfigurator.GetSortTypes(inIdCase, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetSortTree(int inIdCase)
      {
         IPluginDataSet dataSet;
         ApiCheck(appConfigurator.GetSortTree(inIdCase, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetSortTable(int inIdCase)
      {
         IPluginDataSet dataSet;
         ApiCheck(appConfigurator.GetSortTable(inIdCase, out dataSet));
         return dataSet;
      }
   }
}
