/*
 * Looks up which directory attributes a report shows, and the labels or column names that go with
 * them, through database queries keyed by page code and user. Most attribute lookups share one
 * pattern. Page codes named in SpecialReports, or ending in CUSTATTR, return fixed sets from
 * Constants. Otherwise the page code is turned into a page id and the current user's attribute
 * rows are read; if none come back, the same query is repeated with USER_GUID "1". The mandatory
 * objectguid, adspath and objectclass entries can be placed first, which makes later database rows
 * with those keys be skipped or renamed. Further helpers read a report's stored filter and build
 * option lists for report parameter controls.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.ActiveDirectory.Entities;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using MireVo.Reports.ReportBase.Entities;
using SoldeVik.QueryHelper;
using DalsaTra.Utils;

#endregion

namespace MireVo.Reports.ReportBase.Utils
{
    /// <summary>
    /// Report Helper class
    /// </summary>
    public class ReportHelper
    {
        /// <summary>
        /// Page codes whose attribute sets come from Constants instead of the database. A code
        /// matches only when it equals a member name exactly, because Contains on Enum.GetNames
        /// compares strings case-sensitively.
        /// </summary>
        public enum SpecialReports
        {
            MANDOPTATTRCLS,
            CUSTATTR,
            FSMO,
            RPT_FSMO,
            RPT_VWNGATTROFOBJ,
            RPT_VWNGROOTDSE,
            RPT_USR_LOG_HISTORY,
            RPT_IEDETAILS,
            RPT_JAVASETTINGS,
            RPT_LSTAPPSPATCHES,
            RPT_LSTAPPSPATCHESDTLS,
            RPT_LSTALLPERMOFGRP,
            RPT_USR_ACC_PROPS,
            RPT_VWCLSATTR
        }


        #region Public methods
        /// <summary>
        /// Get list of Report Attributes
        /// </summary>
        /// <param name="PageCode">Report Page Code</param>
        /// <returns>List of attributes assigned to report</returns>
        public static Dictionary<string, string> GetReportAttributes(string PageCode, IUser iUser, bool isAddMandatoryAttributes, string key = null)
        {
            Dictionary<string, string> rptAttributes = new Dictionary<string, string>();

            // Special codes return before any mandatory entry is added and before any database
            // call, and the dictionary from Constants is returned as it is. CUSTATTR matches by
            // name, while a code such as RPT_CUSTATTR matches through EndsWith. PageCode must not
            // be null, because EndsWith is called on it.
            if (Enum.GetNames(typeof(SpecialReports)).Contains(PageCode) || PageCode.EndsWith(SpecialReports.CUSTATTR.ToString()))
            {
                return ReportAttributesSpecial(PageCode);
            }

            // The mandatory entries go in first, so a database row with one of the same lowercased
            // keys takes the _dummy branch below.
            if (isAddMandatoryAttributes)
            {
                AddMandatoryAttributes(rptAttributes);
            }

            DBParameter dbparameterforreport = new DBParameter("PAGE_CODE", PageCode);
            // PageCode must match a stored report. ExecuteScalar returns the page id as an object,
            // and ToString on a null result throws before any attribute query runs.
            object pageId = DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_REPORT_ID"), new DBParameter[] { dbparameterforreport });

            DBParameter[] values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID",iUser.UserGuid.ToString())
                                                    };

            DataSet attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTRIBUTES"), "REPORT_ATTRIBUTES", values);

            // An empty result for the current user triggers a second read with USER_GUID "1", so
            // rows stored under that value serve as defaults for users who have none of their own.
            if ((attrDataSet.Tables["REPORT_ATTRIBUTES"] == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0))
            {
                values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID","1")
                                                    };
                if (attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0)
                {
                    attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTRIBUTES"), "REPORT_ATTRIBUTES", values);
                }
            }

            // Column names are numbered from 1 in row order, regardless of the mandatory entries
            // already in the dictionary. For example, rows cn, mail, cn give cn=Column1,
            // mail=Column2 and cn_dummy=Column3.
            int count = 1;
            foreach (DataRow dr in attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows)
            {
                if (string.IsNullOrEmpty(key))
                {
                    // Keys are lowercased attribute names. A name that is already present is
                    // stored again with _dummy appended, so its column is kept instead of being
                    // rejected by Add.
                    if (rptAttributes.ContainsKey(dr["ATTRIBUTE_VALUE"].ToString().ToLower()))
                    {
                        rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower() + "_dummy", "Column" + count);
                    }
                    else
                    {
                        rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower(), "Column" + count);
                    }
                }
                else
                {
                    // When a key column is given, its value is used as the key unchanged, with no
                    // lowercasing and no duplicate check, so the values in that column must be
                    // unique or Add throws.
                    rptAttributes.Add(dr[key].ToString(), "Column" + count);
                }

                count = count + 1;
            }
            return rptAttributes;
        }
        /// <summary>
        /// Get list of Report Attributes
        /// </summary>
        /// <param name="PageCode">Report Page Code</param>
        /// <returns>List of attributes assigned to report</returns>
        public static Dictionary<string, string> GetReportAttrAssigned(string PageCode, IUser iUser, bool isAddMandatoryAttributes)
        {
            Dictionary<string, string> rptAttributes = new Dictionary<string, string>();
            #region Special REPORT Dashboard Management
            if (Enum.GetNames(typeof(SpecialReports)).Contains(PageCode) || PageCode.EndsWith(SpecialReports.CUSTATTR.ToString()))
            {
                return ReportAttributesSpecial(PageCode);
            }
            #endregion Special Report

            if (isAddMandatoryAttributes)
            {
                AddMandatoryAttributes(rptAttributes);
            }

            DBParameter dbparameterforreport = new DBParameter("PAGE_CODE", PageCode);
            object pageId = DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_REPORT_ID"), new DBParameter[] { dbparameterforreport });

            DBParameter[] values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID",iUser.UserGuid.ToString())
                                                    };

            // Same lookup and fallback as GetReportAttributes, but through GET_REPORT_ATTR_NORMAL,
            // and the values are the ATTRIBUTE_TEXT labels instead of generated column names.
            DataSet attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTR_NORMAL"), "REPORT_ATTRIBUTES", values);
            if ((attrDataSet.Tables["REPORT_ATTRIBUTES"] == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0))
            {
                values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID","1")
                                                    };
                if (attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0)
                {
                    attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTR_NORMAL"), "REPORT_ATTRIBUTES", values);
                }
            }

            foreach (DataRow dr in attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows)
            {
                // The first row for a lowercased name wins and later repeats are dropped.
                // Mandatory entries added above also win over database rows that have the same
                // key.
                if (!rptAttributes.ContainsKey(dr["ATTRIBUTE_VALUE"].ToString().ToLower()))
                {
                    rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower(), dr["ATTRIBUTE_TEXT"].ToString());
                }
            }
            return rptAttributes;
        }

        /// <summary>
        /// Get list of Report Attributes
        /// </summary>
        /// <param name="PageCode">Report Page Code</param>
        /// <returns>List of attributes assigned to report</returns>
        public static Dictionary<string, string> GetReportAllAttributes(string PageCode, IUser iUser, bool isAddMandatoryAttributes)
        {
            Dictionary<string, string> rptAttributes = new Dictionary<string, string>();
            #region Special REPORT Dashboard Management
            if (Enum.GetNames(typeof(SpecialReports)).Contains(PageCode) || PageCode.EndsWith(SpecialReports.CUSTATTR.ToString()))
            {
                return ReportAttributesSpecial(PageCode);
            }
            #endregion Special Report

            if (isAddMandatoryAttributes)
            {
                AddMandatoryAttributes(rptAttributes);
            }

            DBParameter dbparameterforreport = new DBParameter("PAGE_CODE", PageCode);
            object pageId = DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_REPORT_ID"), new DBParameter[] { dbparameterforreport });

            DBParameter[] values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID",iUser.UserGuid.ToString())
                                                    };

            // Differs from GetReportAttrAssigned only in its query,
            // GET_REPORT_ALL_ATTRIBUTES_PARTICULAR; the special-code return, the user fallback and
            // the first-row-wins rule are the same.
            DataSet attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ALL_ATTRIBUTES_PARTICULAR"), "REPORT_ATTRIBUTES", values);

            if ((attrDataSet.Tables["REPORT_ATTRIBUTES"] == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0))
            {
                values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID","1")
                                                    };
                if (attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0)
                {
                    attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ALL_ATTRIBUTES_PARTICULAR"), "REPORT_ATTRIBUTES", values);
                }
            }

            foreach (DataRow dr in attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows)
            {
                if (!rptAttributes.ContainsKey(dr["ATTRIBUTE_VALUE"].ToString().ToLower()))
                {
                    rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower(), dr["ATTRIBUTE_TEXT"].ToString());
                }
            }
            return rptAttributes;
        }
        /// <summary>
        /// Get list of Report Attributes
        /// </summary>
        /// <param name="PageCode">Report Page Code</param>
        /// <returns>List of attributes assigned to report</returns>
        public static Dictionary<string, KeyValuePair<string, string>> GetReportAdditionalAttributes(string PageCode, IUser iUser, bool isAddMandatoryAttributes)
        {
            Dictionary<string, KeyValuePair<string, string>> rptAttributes = new Dictionary<string, KeyValuePair<string, string>>();

            DBParameter dbparameterforreport = new DBParameter("PAGE_CODE", PageCode);
            // There is no special-code return here, so every page code, including those in
            // SpecialReports, must resolve to a page id, or ToString on the null scalar throws.
            object pageId = DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_REPORT_ID"), new DBParameter[] { dbparameterforreport });

            DBParameter[] values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID",iUser.UserGuid.ToString())
                                                    };

            DataSet attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ALL_ATTRIBUTES_SPECIAL"), "REPORT_ATTRIBUTES", values);

            if ((attrDataSet.Tables["REPORT_ATTRIBUTES"] == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0))
            {
                values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID","1")
                                                    };
                if (attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0)
                {
                    attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ALL_ATTRIBUTES_SPECIAL"), "REPORT_ATTRIBUTES", values);
                }
            }

            foreach (DataRow dr in attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows)
            {
                // A row whose lookup or insert throws is skipped by the empty catch, so the result
                // holds only the rows that went through, with no sign of which rows were left out.
                try
                {
                    if (!rptAttributes.ContainsKey(dr["ATTRIBUTE_VALUE"].ToString().ToLower()))
                    {
                        // The key is the lowercased attribute name. The value pairs the
                        // Constants.AdditionalAttributes entry for the name as stored, not
                        // lowercased, with the ATTRIBUTE_TEXT label.
                        rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower(), new KeyValuePair<string, string>(Constants.AdditionalAttributes[dr["ATTRIBUTE_VALUE"].ToString()], dr["ATTRIBUTE_TEXT"].ToString()));
                    }
                }
                catch (Exception)
                { }
            }
            return rptAttributes;
        }
        /// <summary>
        /// Get list of Report Attributes
        /// </summary>
        /// <param name="PageCode">Report Page Code</param>
        /// <returns>List of attributes assigned to report</returns>
        public static Dictionary<string, KeyValuePair<string, string>> GetReportAdditionalAttrAssigned(string PageCode, IUser iUser, bool isAddMandatoryAttributes)
        {
            Dictionary<string, KeyValuePair<string, string>> rptAttributes = new Dictionary<string, KeyValuePair<string, string>>();

            DBParameter dbparameterforreport = new DBParameter("PAGE_CODE", PageCode);
            object pageId = DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_REPORT_ID"), new DBParameter[] { dbparameterforreport });

            DBParameter[] values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID",iUser.UserGuid.ToString())
                                                    };

            // Same as GetReportAdditionalAttributes apart from the GET_REPORT_ATTR_SPECIAL query.
            DataSet attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTR_SPECIAL"), "REPORT_ATTRIBUTES", values);

            if ((attrDataSet.Tables["REPORT_ATTRIBUTES"] == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows == null || attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0))
            {
                values = new DBParameter[2]{
                                                        new DBParameter("PAGE_ID",pageId.ToString()),
                                                        new DBParameter("USER_GUID","1")
                                                    };
                if (attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows.Count == 0)
                {
                    attrDataSet = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_ATTR_SPECIAL"), "REPORT_ATTRIBUTES", values);
                }
            }

            foreach (DataRow dr in attrDataSet.Tables["REPORT_ATTRIBUTES"].Rows)
            {
                try
                {
                    if (!rptAttributes.ContainsKey(dr["ATTRIBUTE_VALUE"].ToString().ToLower()))
                    {
                        rptAttributes.Add(dr["ATTRIBUTE_VALUE"].ToString().ToLower(), new KeyValuePair<string, string>(Constants.AdditionalAttributes[dr["ATTRIBUTE_VALUE"].ToString()], dr["ATTRIBUTE_TEXT"].ToString()));
                    }
                }
                catch (Exception)
                { }
            }
            return rptAttributes;
        }

        /// <summary>
        /// Returns the fixed attribute set for a special page code. Exact enum names go through the
        /// switch, which has a case for all 14 members. Other codes ending in CUSTATTR get the
        /// custom attribute set, and anything else gets null, which the public callers never reach
        /// because they test the same two conditions first.
        /// </summary>
        private static Dictionary<string, string> ReportAttributesSpecial(string PageCode)
        {
            if (Enum.GetNames(typeof(SpecialReports)).Contains(PageCode))
            {
                // Enum.Parse cannot fail here, because the name was just found among the enum's
                // names.
                switch ((SpecialReports)Enum.Parse(typeof(SpecialReports), PageCode))
                {
                    case SpecialReports.MANDOPTATTRCLS:
                        return Constants.AttributesofMandAndOptAttributes();
                    case SpecialReports.CUSTATTR:
                        return Constants.AttributesofCustomAttributes();
                    // Several codes share one set: FSMO with RPT_FSMO, the three codes that return
                    // AttributesOfACL, and CUSTATTR with RPT_VWCLSATTR.
                    case SpecialReports.FSMO:
                    case SpecialReports.RPT_FSMO:
                        return Constants.FSMOAttributes;
                    case SpecialReports.RPT_VWNGATTROFOBJ:
                    case SpecialReports.RPT_VWNGROOTDSE:
                    case SpecialReports.RPT_USR_ACC_PROPS:
                        return Constants.AttributesOfACL();
                    case SpecialReports.RPT_USR_LOG_HISTORY:
                        return Constants.LogONHistory();
                    case SpecialReports.RPT_IEDETAILS:
                        return Constants.IEDetails();
                    case SpecialReports.RPT_JAVASETTINGS:
                        return Constants.JavaDetails();
                    case SpecialReports.RPT_LSTAPPSPATCHES:
                        return Constants.ListofAppsPatches();
                    case SpecialReports.RPT_LSTAPPSPATCHESDTLS:
                        return Constants.ListofAppsPatchesDtls();
                    case SpecialReports.RPT_LSTALLPERMOFGRP:
                        return Constants.AllPermissionsOfGroupAttributes;
                    case SpecialReports.RPT_VWCLSATTR:
                        return Constants.AttributesofCustomAttributes();
                }
            }
            if (PageCode.EndsWith(SpecialReports.CUSTATTR.ToString()))
            {
                return Constants.AttributesofCustomAttributes();
            }
            return null;
        }

        /// <summary>
        /// Reads the FILTER_VALUE column of the first row that GET_REPORT_FILTER returns for the
        /// report's PageCode. Any further rows are ignored, and when there is no table or no row
        /// the result is an empty string.
        /// </summary>
        public static string GetReportfilter(ReportParameters reportParameters)
        {
            string reportFilter = string.Empty;

            DBParameter dBPara = new DBParameter("REPORT_CODE", reportParameters.PageCode);
            DataSet dsResult = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_FILTER"), "REPORT_FILTER", dBPara);
            if (dsResult != null && dsResult.Tables["REPORT_FILTER"] != null)
            {
                if (dsResult.Tables["REPORT_FILTER"].Rows.Count > 0)
                {
                    reportFilter = dsResult.Tables["REPORT_FILTER"].Rows[0]["FILTER_VALUE"].ToString();
                }
            }

            return reportFilter;
        }

        /// <summary>
        /// Same lookup as GetReportfilter, but returns the FILTER_QUERY column of that first row.
        /// </summary>
        public static string GetReportfilterQuery(ReportParameters reportParameters)
        {
            string reportFilter = string.Empty;

            DBParameter dBPara = new DBParameter("REPORT_CODE", reportParameters.PageCode);
            DataSet dsResult = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORT_FILTER"), "REPORT_FILTER", dBPara);
            if (dsResult != null && dsResult.Tables["REPORT_FILTER"] != null)
            {
                if (dsResult.Tables["REPORT_FILTER"].Rows.Count > 0)
                {
                    reportFilter = dsResult.Tables["REPORT_FILTER"].Rows[0]["FILTER_QUERY"].ToString();
                }
            }

            return reportFilter;
        }

        #region Data Sources

        /// <summary>
        /// Get data source to control report params
        /// </summary>
        /// <param name="source">key to identify data source.</param>
        /// <returns>dictionary collections with lable along with values as string. ready to add in control.</returns>
        public static Dictionary<string, string> GetDataSource(string source)
        {
            // Holds the options for a report parameter control, keyed by label; an unknown source
            // leaves it empty.
            Dictionary<string, string> _dataSource = new Dictionary<string, string>();

            // Any failure, whether from the query or from Add, is swallowed, and the method
            // returns whatever _dataSource holds at that moment.
            try
            {
                switch (source)
                {
                    case "OS":
                        {
                            DataSet distinctOSFromLatestRecords = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_OS_LIST"), "OPERATING_SYSTEMS");
                            // OS_NAME becomes the key, so a repeated name makes Add throw; the
                            // catch then returns only the entries added before that row.
                            foreach (DataRow dr in distinctOSFromLatestRecords.Tables[0].Rows)
                            {
                                _dataSource.Add(dr["OS_NAME"].ToString(), dr["OS_VALUE"].ToString());
                            }
                        }
                        break;

                    case "Type":
                        {
                            // For each named source, the Constants value is returned in place of
                            // the dictionary created above.
                            _dataSource = Constants.lstgrouptype;
                        }
                        break;

                    case "Scope":
                        {
                            _dataSource = Constants.lstgroupScope;
                        }
                        break;

                    case "Class Type":
                        {
                            _dataSource = Constants.lstClassType;
                        }
                        break;

                    case "Attribute Type":
                        {
                            _dataSource = Constants.lstAttributeType;
                        }
                        break;
                    case "Class":
                        {
                            _dataSource = Constants.lstClassAttr;
                        }
                        break;
                    case "Create/Modify Date":
                        {
                            _dataSource = Constants.UserCreationdateAttributes;
                        }
                        break;
                    case "DateRangeOptions":
                        {
                            _dataSource = Constants.DateRangeOptions;
                        }
                        break;
                    case "Object":
                        {
                            _dataSource = Constants.Objectypes;
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return _dataSource;
        }
        #endregion
        #endregion

        /// <summary>
        /// Adds the three entries that every non-special report carries, with display labels as
        /// their values. Add throws if any of these keys is already present, so this must run on a
        /// dictionary that lacks them, as the callers here do by calling it first on a new
        /// dictionary.
        /// </summary>
        public static void AddMandatoryAttributes(Dictionary<string, string> rptAttributes)
        {
            rptAttributes.Add("objectguid", "Guid");
            rptAttributes.Add("adspath", "ADS Path");
            rptAttributes.Add("objectclass", "Object Class");
        }
    }

}
