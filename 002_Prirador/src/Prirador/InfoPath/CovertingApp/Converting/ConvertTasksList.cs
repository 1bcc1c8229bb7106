/*
 * Reads conversion tasks from a SharePoint list through the client object model and writes results
 * back to it. The constructor builds one ClientContext with network credentials and a list
 * reference that every later call shares. GetTasks loads the items and maps each to a ConvertTask,
 * RemoveTask deletes an item and WriteException stores an error text on one. Each of these calls
 * sends its own request with ExecuteQuery.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Prirador.InfoPath.CovertingApp.Converting
{
    class ConvertTasksList
    {
        #region ListRelatedDataNames

        /// <summary>
        /// Title used by GetByTitle and internal names of the columns read and written below.
        /// </summary>
        private const string TasksListName = "Prirador Converting List";
        private const string SourceFieldName = "SourceURL";
        private const string DestinationFieldName = "DestinationURL";
        private const string AdditionalInfoFieldName = "AdditionalInfo";
        private const string LogInfoFieldName = "LogInfo";

        #endregion

        private ClientContext context;
        private List list;

        /// <summary>
        /// All four arguments must be non-empty or an ArgumentException is thrown; the list
        /// reference stays a proxy until a query runs.
        /// </summary>
        internal ConvertTasksList(string caSiteURL, string domain, string userLogin, string userPassword)
        {
            Helper.Validation.NotNullOrEmpty(caSiteURL, "Central Admin Site URL");
            Helper.Validation.NotNullOrEmpty(domain, "Domainn");
            Helper.Validation.NotNullOrEmpty(userLogin, "User Login");
            Helper.Validation.NotNullOrEmpty(userPassword, "User Password");

            context = new ClientContext(caSiteURL);
            context.Credentials = new NetworkCredential(userLogin, userPassword, domain);
            list = context.Web.Lists.GetByTitle(TasksListName);
        }

        internal List<ConvertTask> GetTasks()
        {
            List<ConvertTask> tasks = new List<ConvertTask>();

            CamlQuery camlQuery = new CamlQuery();
            // The view limits the returned fields to the four columns plus ID and sets no filter,
            // so items are not narrowed by any condition.
            camlQuery.ViewXml = string.Format("<View><ViewFields><FieldRef Name='{0}'/><FieldRef Name='{1}' /><FieldRef Name='{2}' /><FieldRef Name='{3}' /><FieldRef Name='ID' /></ViewFields></View>",
                                                                                    SourceFieldName,     DestinationFieldName,    AdditionalInfoFieldName, LogInfoFieldName);
            
            var collection = list.GetItems(camlQuery);

            context.Load(collection);
            context.ExecuteQuery();

            if(collection.Count() > 0) {

                foreach(var item in collection) {
                    // Each task gets the context's credentials; a null column value becomes an
                    // empty string, and the AdditionalInfo column supplies the view name.
                    ConvertTask task = new ConvertTask(context.Credentials);
                    task.SourceURL = item.FieldValues[SourceFieldName] != null ? item.FieldValues[SourceFieldName].ToString() : string.Empty;
                    task.DestinationURL = item.FieldValues[DestinationFieldName] != null ? item.FieldValues[DestinationFieldName].ToString() : string.Empty;
                    task.ViewName = item.FieldValues[AdditionalInfoFieldName]!= null ? item.FieldValues[AdditionalInfoFieldName].ToString() : string.Empty;
                    task.ID = item.Id;
                    task.LogInfo = item.FieldValues[LogInfoFieldName] != null ? item.FieldValues[LogInfoFieldName].ToString() : string.Empty;

                    tasks.Add(task);
                }
            }
            return tasks;
        }

        internal void RemoveTask(ConvertTask task)
        {
            Helper.Validation.NotNull(task, "ConvertTask");
            
            // The item is found by the task's ID and the deletion is sent to the server at once.
            ListItem taskListItem = list.GetItemById(task.ID);
            taskListItem.DeleteObject();            
            context.ExecuteQuery();
        }

        internal void WriteException(ConvertTask task, string exception)
        {
            Helper.Validation.NotNull(task, "ConvertTask");
            Helper.Validation.NotNullOrEmpty(exception, "ExceptionMessage");

            // The message replaces whatever LogInfo held before, and the item stays in the list.
            ListItem taskListItem = list.GetItemById(task.ID);
            taskListItem[LogInfoFieldName] = exception;
            taskListItem.Update();
            context.ExecuteQuery();        
        }
    }
}
