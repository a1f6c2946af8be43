/*
 * Builds an in-memory data set for a workflow request. CreateWFRequest creates the WORKFLOW table
 * with a single row. CreateWFRequestWithAttributes calls it, then adds WORKFLOW_OBJECTS and
 * WF_OBJECT_ATTRIBUTES linked by data relations. It fills the attributes from the request
 * parameters and from the request object's writable directory properties. Keys start as negative
 * temporary numbers.
 */
using System;
using System.Data;
using System.Reflection;
using DalsaTra.Attributes;
using DalsaTra.Entities;
using DalsaTra.Extensions;
using MireVo.ADM.Common.Utils;

namespace MireVo.ADM.Common.ConvertData
{
    /// <summary>
    /// Builds the rows of a new workflow request (WORKFLOW, and for a change of attributes its
    /// WORKFLOW_OBJECTS and WF_OBJECT_ATTRIBUTES rows, joined by relations so that the keys the
    /// database gives pass on to the child rows). New requests wait for review (step 1).
    /// </summary>
    public class WorkFlowConfigurator
    {
        public static DataSet CreateWFRequest(WorkFlowObject wfObject, IUser iUser)
        {
            DataSet ds = new DataSet();
            DataTable workflow = ds.Tables.Add("WORKFLOW");
            DataColumn id = workflow.Columns.Add("WORKFLOW_ID", typeof(int));
            id.AutoIncrement = true;
            // Seed and step of -1 make the first generated key -1, then -2, so generated keys
            // cannot clash with positive ones.
            id.AutoIncrementSeed = -1;
            id.AutoIncrementStep = -1;
            workflow.PrimaryKey = new[] { id };
            foreach (string column in new[] { "ACTION_TYPE", "DOMAIN_ID", "OBJECT_GUID", "OBJECT_NAME", "OBJECT_TYPE", "PAGE_ID", "REQUESTED_BY", "WORKFLOW_DESC", "WORKFLOW_STATUS", "WORKFLOW_STEP" })
            {
                // Columns ending in _ID (DOMAIN_ID, PAGE_ID) are int; all others, including
                // OBJECT_GUID and WORKFLOW_STEP, are strings.
                workflow.Columns.Add(column, column.EndsWith("_ID") ? typeof(int) : typeof(string));
            }
            // Passing null lets the auto-increment column fill WORKFLOW_ID with -1; the final
            // value sets WORKFLOW_STEP to "1".
            workflow.Rows.Add(null, wfObject.ActionType, wfObject.DomainId, wfObject.ObjectGuid, wfObject.ObjectName, wfObject.ObjectType, wfObject.PageId,
                wfObject.RequestedBy, wfObject.WorkFlowDescription, wfObject.WorkFlowStatus, "1");
            return ds;
        }

        /// <summary>
        /// The request with the attributes it would set: the request parameters and the directory
        /// attributes that the requested object holds values for.
        /// </summary>
        public static DataSet CreateWFRequestWithAttributes(WorkFlowObject wfObject, IUser iUser)
        {
            DataSet ds = CreateWFRequest(wfObject, iUser);
            DataTable objects = ds.Tables.Add("WORKFLOW_OBJECTS");
            DataColumn objectId = objects.Columns.Add("OBJECT_ID", typeof(int));
            objectId.AutoIncrement = true;
            objectId.AutoIncrementSeed = -1;
            objectId.AutoIncrementStep = -1;
            objects.PrimaryKey = new[] { objectId };
            objects.Columns.Add("WORKFLOW_ID", typeof(int));
            objects.Columns.Add("OBJECT_GUID");
            DataTable attributes = ds.Tables.Add("WF_OBJECT_ATTRIBUTES");
            attributes.Columns.Add("OBJECT_ID", typeof(int));
            attributes.Columns.Add("ATTRIBUTE_NAME");
            attributes.Columns.Add("ATTRIBUTE_VALUE");
            // The relations add foreign key constraints, so every child key must match a parent
            // row, and a changed parent key cascades to its children.
            ds.Relations.Add(ds.Tables["WORKFLOW"].Columns["WORKFLOW_ID"], objects.Columns["WORKFLOW_ID"]);
            ds.Relations.Add(objectId, attributes.Columns["OBJECT_ID"]);
            // The single object row gets OBJECT_ID -1 and takes the workflow row's key.
            DataRow request = objects.Rows.Add(null, ds.Tables["WORKFLOW"].Rows[0]["WORKFLOW_ID"], wfObject.ObjectGuid);
            foreach (var parameter in wfObject.MiscRequestParams ?? new System.Collections.Generic.Dictionary<string, object>())
            {
                // Parameter values are stored as text, and a null value becomes an empty string.
                attributes.Rows.Add(request["OBJECT_ID"], parameter.Key, Convert.ToString(parameter.Value));
            }
            if (wfObject.WorkFlowRequestObject != null)
            {
                foreach (PropertyInfo property in wfObject.WorkFlowRequestObject.GetType().GetProperties())
                {
                    DirectoryPropertyAttribute attribute = property.GetAttribute<DirectoryPropertyAttribute>();
                    // Properties with no DirectoryProperty attribute, or marked ReadOnly, are
                    // skipped without being read; null values are skipped too.
                    object value = attribute == null || attribute.ReadOnly ? null : property.GetValue(wfObject.WorkFlowRequestObject, null);
                    if (value != null)
                    {
                        // Arrays are joined with semicolons, so {"a", "b"} is stored as "a;b".
                        attributes.Rows.Add(request["OBJECT_ID"], attribute.Name, value is object[] ? string.Join(";", (object[])value) : Convert.ToString(value));
                    }
                }
            }
            return ds;
        }
    }
}
