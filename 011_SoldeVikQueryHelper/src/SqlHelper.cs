/*
 * Maps a query name to the text of a SQL Server statement, or a batch of statements, for other
 * code to run. A single static method does all the work. It first normalises the optional where
 * condition so that it begins with WHERE. A switch on the exact name then picks a literal or
 * builds the text piece by piece in a StringBuilder. Many entries append the normalised condition
 * after a SELECT, others embed named parameters such as @USER_GUID that must be bound before
 * execution, and several return multiple result sets whose order readers can rely on. No state
 * survives between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.SqlTypes;

namespace SoldeVik.QueryHelper
{
    /// <summary>
    /// Has no fields. Each call builds its text from local variables only, so concurrent calls
    /// never share anything and there is no setup to do before calling GetQuery.
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// Returns the SQL text of the named query. A where condition that does not contain
        /// the WHERE keyword gets it prefixed.
        /// </summary>
        /// <param name="strQueryName">Name of the query.</param>
        /// <param name="whereCondition">Condition appended to queries that take one; may be null.</param>
        /// <returns>The SQL text, or an empty string for an unknown query name.</returns>
        public static string GetQuery(string strQueryName, string whereCondition)
        {
            // Stays empty unless a case assigns it. The switch has no default branch, so a name
            // that matches no case gives back an empty string rather than throwing.
            string strSqlquery = string.Empty;
            // A new builder is made on every call. Only the cases that assemble their text from
            // several appends use it; cases that assign a single literal ignore it.
            System.Text.StringBuilder queryBuilder = new System.Text.StringBuilder();

            // Turning null into an empty string lets the ToUpper, Length and concatenation steps
            // below run without null checks. Cases that append the condition then append nothing.
            if (whereCondition == null)
                whereCondition = string.Empty;

            // A prefix is added only when the condition is non-empty, its trimmed upper-case copy
            // does not start with WHERE, and WHERE is not found anywhere after position 0.
            // "ROLE_ID=3" becomes "WHERE ROLE_ID=3". " where ROLE_ID=3" is left alone because the
            // trimmed check sees WHERE. "ROLE_ID IN (SELECT ROLE_ID FROM T WHERE X=1)" is also
            // left alone because WHERE is found at a position above 0.
            if (!whereCondition.ToUpper().Trim().StartsWith("WHERE") && whereCondition.Length > 0 && whereCondition.ToUpper().IndexOf("WHERE") <= 0)
            {
                // From here on, a non-empty condition reads as a full clause. That is why most
                // cases below append it straight after a table name with nothing in between.
                whereCondition = "WHERE " + whereCondition;
            }

            // Matching is an exact, case-sensitive string comparison. "get_domain" matches no case
            // and ends with the empty result.
            switch (strQueryName)
            {
                #region Security Pages
                case "SECURITY_PAGES":
                    //Added for  getting correct menu items based on every role to the particular user
                    queryBuilder.Append(" SELECT SP.PAGE_ID,SP.PAGE_NAME,SP.PAGE_DESC,(CASE SP.PAGE_URL  WHEN NULL THEN SP.PAGE_URL WHEN '' THEN SP.PAGE_URL ELSE SP.PAGE_URL + '?ParentPageId=' + CAST(SP.PAGE_ID AS VARCHAR) END) AS PAGE_URL,");
                    // The first UNION branch reaches pages through SECURITY_ROLE_PAGES and
                    // SECURITY_USER_ROLES. A user with several roles gets every page that any of
                    // those roles grants.
                    queryBuilder.Append(" SP.PARENT_PAGE_ID,SP.PAGE_GROUP_ID,SPG.PAGE_GROUP_NAME FROM SECURITY_PAGES SP INNER JOIN  SECURITY_PAGE_GROUPS SPG ON SP.PAGE_GROUP_ID = SPG.PAGE_GROUP_ID INNER JOIN SECURITY_ROLE_PAGES SRP ON SP.PAGE_ID = SRP.PAGE_ID ");
                    // Only pages flagged for the menu and active are kept. IS_MENU_IND and
                    // IS_ACTIVE are unqualified here, so they must resolve to a single table in
                    // the join.
                    queryBuilder.Append(" INNER JOIN SECURITY_USER_ROLES SUR ON SRP.ROLE_ID=SUR.ROLE_ID WHERE SUR.USER_GUID=@USER_GUID AND IS_MENU_IND='Y' AND IS_ACTIVE=1 UNION");
                    // Added for  getting individually permitted menu items  to the particular user
                    queryBuilder.Append(" SELECT SP.PAGE_ID,SP.PAGE_NAME,SP.PAGE_DESC,(CASE SP.PAGE_URL  WHEN NULL THEN SP.PAGE_URL WHEN '' THEN SP.PAGE_URL ELSE SP.PAGE_URL + '?ParentPageId=' + CAST(SP.PAGE_ID AS VARCHAR) END) AS PAGE_URL,");
                    // The second branch adds pages granted to the user directly through
                    // SECURITY_USER_ROLES_PG_OVRD, whatever roles the user holds.
                    queryBuilder.Append(" SP.PARENT_PAGE_ID,SP.PAGE_GROUP_ID,SPG.PAGE_GROUP_NAME FROM SECURITY_PAGES SP INNER JOIN  SECURITY_PAGE_GROUPS SPG ON SP.PAGE_GROUP_ID = SPG.PAGE_GROUP_ID INNER JOIN SECURITY_USER_ROLES_PG_OVRD SRPOV ON SP.PAGE_ID = SRPOV.PAGE_ID ");
                    // Uses the same @USER_GUID value as the first branch. Binding it once covers
                    // both places.
                    queryBuilder.Append(" INNER JOIN SECURITY_USERS SU ON SU.USER_GUID=SRPOV.USER_GUID  WHERE SU.USER_GUID=@USER_GUID AND SP.IS_MENU_IND='Y' AND SP.IS_ACTIVE=1 UNION");
                    // The third branch always adds the page with PAGE_ID 2, with no user, menu or
                    // active filter. Every user's result therefore includes that row.
                    queryBuilder.Append(" SELECT PAGE_ID,PAGE_NAME,PAGE_DESC,(CASE PAGE_URL  WHEN NULL THEN PAGE_URL WHEN '' THEN PAGE_URL ELSE PAGE_URL + '?ParentPageId=' + CAST(SECURITY_PAGES.PAGE_ID AS VARCHAR) END) AS PAGE_URL, ");
                    queryBuilder.Append(" PARENT_PAGE_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_NAME FROM SECURITY_PAGES,SECURITY_PAGE_GROUPS WHERE SECURITY_PAGES.PAGE_GROUP_ID = SECURITY_PAGE_GROUPS.PAGE_GROUP_ID AND SECURITY_PAGES.PAGE_ID=2 ");
                    // UNION drops duplicate rows. A page granted both by a role and by an override
                    // appears once, and so does page 2 if a branch above already returned it.
                    strSqlquery = queryBuilder.ToString();

                    break;

                case "SECURITY_ROLEPAGES_NEW":
                    // @PAGE_ID is concatenated straight into the URL text. It must therefore be
                    // bound as a string type, because SQL Server would otherwise try to convert
                    // the URL text to a number.
                    queryBuilder.Append("SELECT DISTINCT SECURITY_PAGES.PAGE_NAME,SECURITY_PAGES.IS_MENU_IND,SECURITY_PAGES.IS_TREE_IND,SECURITY_PAGES.PARENT_PAGE_ID,SECURITY_PAGES.SORT_ORDER, SECURITY_PAGES.PAGE_DESC,PAGE_URL+'?ParentPageId=' + @PAGE_ID AS PAGE_URL, SECURITY_PAGES.PAGE_ID, SECURITY_ROLE_PAGES.PERMISSION_CODE ");
                    // SECURITY_USERS takes part only through the @USER_GUID filter and is not
                    // joined to the page tables. If no user row matches, the query returns no
                    // rows. DISTINCT folds any repeats from that cross product.
                    queryBuilder.Append(" from SECURITY_PAGES, SECURITY_ROLE_PAGES, SECURITY_USERS where SECURITY_ROLE_PAGES.ROLE_ID = @ROLE_ID ");
                    // Needs @ROLE_ID, @PAGE_ID and @USER_GUID bound. The result has at most one
                    // page: the one whose id equals @PAGE_ID, if the role grants it.
                    queryBuilder.Append(" and SECURITY_ROLE_PAGES.PAGE_ID=@PAGE_ID and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_USERS.USER_GUID = @USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "QUICK_LINKS":
                    // The URL carries both the parent id and the group id: 'Rpt.aspx' with parent
                    // 5 and group 12 becomes 'Rpt.aspx?ParentPageId=5&PageGroupId=12'. A page
                    // whose PARENT_PAGE_ID is null gets a null URL, because concatenating with
                    // null gives null.
                    strSqlquery = "SELECT PAGE_ID,PAGE_NAME,PAGE_DESC,PAGE_URL + '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL,PARENT_PAGE_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_NAME,SECURITY_PAGES.SORT_ORDER FROM SECURITY_PAGES,SECURITY_PAGE_GROUPS WHERE SECURITY_PAGES.PAGE_GROUP_ID = SECURITY_PAGE_GROUPS.PAGE_GROUP_ID AND IS_QUICK_LINK='Y'";
                    break;

                case "SECURITY_ALLPAGES":
                    // Same columns and URL rule as QUICK_LINKS, without the IS_QUICK_LINK filter.
                    // It returns every page that has a matching page group.
                    strSqlquery = "SELECT PAGE_ID,PAGE_NAME,PAGE_DESC,PAGE_URL + '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL,PARENT_PAGE_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_NAME,SECURITY_PAGES.SORT_ORDER FROM SECURITY_PAGES,SECURITY_PAGE_GROUPS WHERE SECURITY_PAGES.PAGE_GROUP_ID = SECURITY_PAGE_GROUPS.PAGE_GROUP_ID";
                    break;

                case "SECURITY_ROLEPAGES":
                    // Builds the URL with the same parent/group rule as QUICK_LINKS, together with
                    // the role's PERMISSION_CODE for each page.
                    queryBuilder.Append("SELECT DISTINCT SECURITY_PAGES.PAGE_NAME,SECURITY_PAGES.IS_MENU_IND,SECURITY_PAGES.IS_TREE_IND,SECURITY_PAGES.PARENT_PAGE_ID,SECURITY_PAGES.SORT_ORDER, SECURITY_PAGES.PAGE_DESC,PAGE_URL + '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL, SECURITY_PAGES.PAGE_ID, SECURITY_ROLE_PAGES.PERMISSION_CODE ");
                    // The role comes from the ROLE_ID column on the user's own SECURITY_USERS row.
                    // This differs from the SECURITY_PAGES case, which reads roles from
                    // SECURITY_USER_ROLES.
                    queryBuilder.Append(" from SECURITY_PAGES, SECURITY_ROLE_PAGES, SECURITY_USERS where SECURITY_ROLE_PAGES.ROLE_ID = SECURITY_USERS.ROLE_ID ");
                    queryBuilder.Append(" and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_USERS.USER_GUID = @USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "MENU_PAGES":
                    // The explicit IS NULL test is needed because PARENT_PAGE_ID != 3 is unknown
                    // for a null parent, which would drop top-level pages. There is no user
                    // filter, and rows come back in SORT_ORDER.
                    strSqlquery = "SELECT PAGE_ID,PAGE_NAME,PAGE_DESC,(CASE PAGE_URL  WHEN NULL THEN PAGE_URL WHEN '' THEN PAGE_URL ELSE PAGE_URL + '?ParentPageId=' + CAST(SECURITY_PAGES.PAGE_ID AS VARCHAR) END) AS PAGE_URL,PARENT_PAGE_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_ID,SECURITY_PAGE_GROUPS.PAGE_GROUP_NAME FROM SECURITY_PAGES,SECURITY_PAGE_GROUPS WHERE SECURITY_PAGES.PAGE_GROUP_ID = SECURITY_PAGE_GROUPS.PAGE_GROUP_ID AND IS_MENU_IND='Y' AND  (PARENT_PAGE_ID IS NULL OR PARENT_PAGE_ID !=3) ORDER BY SECURITY_PAGES.SORT_ORDER";
                    break;

                //User Security_Roles page and Project Management          
                case "GET_RES_PAGES":
                    // Appends the condition after the table name. An empty condition returns every
                    // page.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + whereCondition;
                    break;

                #endregion

                case "GET_SEC_USERS":
                    // Appends the condition after the table name. An empty condition returns every
                    // security user.
                    strSqlquery = "SELECT * FROM SECURITY_USERS " + whereCondition;
                    break;
                case "GET_SEC_ROLES_PAGES":
                    // The correlated FOR XML PATH('') subquery joins each role's user names into
                    // one string with a trailing separator, for example 'user1, user2, '. A second
                    // statement follows, so the batch yields two result sets.
                    strSqlquery = "SELECT R.ROLE_NAME,R.ROLE_ID,R.ROLE_DESC,(SELECT U.USER_NAME +', ' from SECURITY_USERS U INNER JOIN SECURITY_USER_ROLES  UR on R.ROLE_ID=UR.ROLE_ID WHERE UR.USER_GUID=U.USER_GUID FOR XML path(''), elements) USERS FROM SECURITY_ROLES R;;SELECT * FROM SECURITY_USER_ROLES";
                    break;
                case "GET_SEC_ROLES":
                    strSqlquery = "SELECT * FROM SECURITY_ROLES " + whereCondition;
                    break;
                case "GET_SEC_STUFF":
                    // Four statements separated only by spaces form one batch and give four result
                    // sets in this order. The same condition goes after every table, so it may
                    // only name columns that all four tables share.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + whereCondition + " SELECT * FROM SECURITY_PAGE_GROUPS " + whereCondition + " SELECT * FROM SECURITY_ROLES " + whereCondition + " SELECT * FROM SECURITY_ROLE_PAGES " + whereCondition;

                    break;

                case "GET_SEC_USER_ROLE_DOMAIN":
                    // ROLE_ID and ROLE_NAME come back as joined text such as '1, 4, ' rather than
                    // numbers, through FOR XML PATH. DOMAIN_NAME is null when no DOMAIN row
                    // matches. Users of @DOMAIN_ID and of domain '1' are both listed, oldest
                    // CREATED_DATE first.
                    strSqlquery = " SELECT U.USER_NAME,U.USER_GUID,U.DOMAIN_ID,U.IMPERSONATION_ENABLE,U.IS_ACTIVE,(select d.DOMAIN_NAME from DOMAIN d where d.DOMAIN_ID = U.DOMAIN_ID) DOMAIN_NAME,(SELECT CONVERT(Varchar,R.ROLE_ID) +', ' from SECURITY_ROLES R INNER JOIN SECURITY_USER_ROLES  UR on R.ROLE_ID=UR.ROLE_ID WHERE UR.USER_GUID=U.USER_GUID FOR XML path(''), elements) ROLE_ID ,(SELECT R.ROLE_NAME +', ' from SECURITY_ROLES R INNER JOIN SECURITY_USER_ROLES  UR on R.ROLE_ID=UR.ROLE_ID WHERE UR.USER_GUID=U.USER_GUID FOR XML path(''), elements)  ROLE_NAME FROM SECURITY_USERS U WHERE U.DOMAIN_ID = @DOMAIN_ID OR U.DOMAIN_ID IN ('1') ORDER BY U.CREATED_DATE ASC ";
                    break;

                case "GET_SEC_ROLE_NAMES":
                    // Needs both @USER_GUID and @DOMAIN_ID. A user matches only when both agree.
                    strSqlquery = " SELECT * FROM SECURITY_USERS WHERE USER_GUID =  @USER_GUID AND DOMAIN_ID = @DOMAIN_ID ";
                    break;
                case "GET_AUTHENTIC":
                    // Returns just the IS_AUTHENTIC column for the rows the condition selects.
                    strSqlquery = "SELECT IS_AUTHENTIC FROM SECURITY_USERS " + whereCondition;
                    break;


                case "GET_PAGES_DOMAINS":
                    // Two result sets. The condition filters only the first, and every DOMAIN row
                    // is always returned second.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + whereCondition + ";SELECT * FROM DOMAIN";
                    break;

                case "GET_ALL_PAGES":
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + whereCondition;
                    break;

                case "GET_PERMITTED_PAGES":
                    // With a condition, it is joined to the role filter by AND: "PAGE_GROUP_ID=3"
                    // gives "WHERE PAGE_GROUP_ID=3 AND PAGE_ID IN(...)". With none, the text
                    // supplies its own WHERE. @ROLE_ID must be bound either way.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + (whereCondition.Length > 0 ? whereCondition + " AND" : "WHERE") + " PAGE_ID  IN(SELECT PAGE_ID FROM SECURITY_ROLE_PAGES WHERE  ROLE_ID =@ROLE_ID )";
                    break;

                case "GET_PERMITTED_PAGES_ROLES":
                    // The condition lands inside the subquery, so it filters SECURITY_ROLE_PAGES
                    // columns. For example, "ROLE_ID=@ROLE_ID" picks the pages of that role. An
                    // empty condition returns every page that appears in any role.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES WHERE PAGE_ID  IN(SELECT PAGE_ID FROM SECURITY_ROLE_PAGES  " + whereCondition + " )";
                    break;

                case "GET_NOT_PERMITTED_PAGES":
                    // Uses the same condition handling as GET_PERMITTED_PAGES but with NOT IN. For
                    // the same role and condition, the two results split SECURITY_PAGES between
                    // them.
                    strSqlquery = "SELECT * FROM SECURITY_PAGES " + (whereCondition.Length > 0 ? whereCondition + " AND" : "WHERE") + " PAGE_ID NOT IN(SELECT PAGE_ID FROM SECURITY_ROLE_PAGES WHERE  ROLE_ID =@ROLE_ID )";
                    break;

                case "GET_ROLE_PAGES":
                    strSqlquery = "SELECT * FROM SECURITY_ROLE_PAGES " + whereCondition;
                    break;

                #region Sys Config - Black berry

                case "BLACK_BERRYCONFIG_ONDOMAIN":
                    // Takes its only filter from @DOMAIN_ID and ignores the where condition.
                    strSqlquery = "SELECT * FROM FWCONFIG WHERE DOMAIN_ID=@DOMAIN_ID";
                    break;
                case "BLACK_BERRYCONFIG":
                    // Returns the whole FWCONFIG table with no filter.
                    strSqlquery = "SELECT * FROM FWCONFIG";
                    break;
                #endregion

                #region Sys Config - Domain
                case "GET_DOMAIN":
                    // Appends the condition after the table name. An empty condition returns every
                    // domain.
                    strSqlquery = "SELECT * FROM DOMAIN " + whereCondition;
                    break;
                case "GET_DOMAIN_CTRL":
                    // Appends the condition after the table name. An empty condition returns every
                    // domain controller row.
                    strSqlquery = "SELECT * FROM DOMAIN_CTRL " + whereCondition;
                    break;
                case "GET_DOMAIN_DTLS":
                    // Two result sets sharing one condition, so it must only name columns that
                    // exist in both DOMAIN and DOMAIN_CTRL, such as DOMAIN_ID.
                    strSqlquery = "SELECT * FROM DOMAIN " + whereCondition + ";SELECT * FROM DOMAIN_CTRL " + whereCondition + ";";
                    break;
                case "GET_LEAST_PRIORITY_DOAMIN":
                    // TOP 1 with a descending sort returns the largest PRIORITY value. An empty
                    // table returns no row at all rather than a null.
                    strSqlquery = "SELECT TOP 1 PRIORITY FROM DOMAIN ORDER BY PRIORITY DESC";
                    break;
                case "GET_LEAST_PRIORITY_DOAMIN_CTRL":
                    // Same pattern for DOMAIN_CTRL: the largest PRIORITY, or no row when the table
                    // is empty.
                    strSqlquery = "SELECT TOP 1 PRIORITY FROM DOMAIN_CTRL ORDER BY PRIORITY DESC";
                    break;
                case "GetDomainControllers":
                    // The two tables are listed with a comma and no join predicate, so the
                    // condition has to supply one, for example "dcs.DOMAIN_ID=Domains.DOMAIN_ID".
                    // Without it, every controller is paired with every domain.
                    strSqlquery = " SELECT domains.DOMAIN_ID,dcs.ENTRY_PATH ,dcs.[USER_NAME],dcs.PASSWORD FROM DOMAIN_CTRL dcs, DOMAIN Domains " + whereCondition;
                    break;

                case "GET_DOMAINCTRLS_DATA":
                    // The inner FOR XML PATH('') joins controller names as 'dc1, dc2, '. LEN
                    // ignores trailing spaces, so it counts 9, and LEFT(…, 8) leaves 'dc1, dc2'.
                    // Primary controllers come first, domain '1' is excluded, and a domain with no
                    // controllers gets null.
                    strSqlquery = "SELECT DOMAIN_ID,DOMAIN_NAME,FRNDLY_DOMAIN_NAME,LEFT(DOMAIN_CTRL,LEN(DOMAIN_CTRL)-1) AS DOMAIN_CONTROLLERS FROM (SELECT D.DOMAIN_ID,D.DOMAIN_NAME,D.FRNDLY_DOMAIN_NAME," +
                    "(SELECT DC.DOMAIN_CTRL_NAME +', ' FROM DOMAIN_CTRL DC INNER JOIN DOMAIN DN ON DN.DOMAIN_ID =DC.DOMAIN_ID  Where DC.DOMAIN_ID=D.DOMAIN_ID order by IS_PRIMARY DESC " +
                     "  FOR XML path(''), elements) DOMAIN_CTRL  FROM DOMAIN D WHERE D.DOMAIN_ID!='1')A";
                    break;
                #endregion

                #region Sys Config  - Schedule Settings

                case "GET_SMTP_SCHEMA":
                    // Appends the condition after the table name. An empty condition returns every
                    // SMTP settings row.
                    strSqlquery = "SELECT * FROM SCHEDULE_SMTP_SETTINGS " + whereCondition;
                    break;
                case "GET_SCHDULE_DTLS":
                    // Appends the condition after the table name. An empty condition returns every
                    // schedule.
                    strSqlquery = "SELECT * FROM  SCHEDULE_SETTINGS " + whereCondition;
                    break;
                case "GET_SCHDULES":
                    // Three result sets: settings, reports with their page description, then
                    // e-mail recipients. The same condition is applied to all three, so a
                    // condition such as "SCHEDULE_ID=5" works, while one naming a column that
                    // exists in only one table would fail.
                    strSqlquery = "SELECT * FROM  SCHEDULE_SETTINGS " + whereCondition + " ;select a.SCHEDULE_ID,a.PAGE_ID,(select PAGE_DESC from SECURITY_PAGES where PAGE_ID=a.PAGE_ID) as PAGE_DESC from SCHEDULE_REPORTS a " + whereCondition + ";SELECT * FROM  SCHEDULE_USER_EMAIL " + whereCondition;
                    break;

                case "GET_COM_SCHEMA":
                    // Three unfiltered result sets in a fixed order: settings, user e-mails, then
                    // reports. The where condition is ignored.
                    queryBuilder.Append("SELECT * FROM  SCHEDULE_SETTINGS");
                    queryBuilder.Append(";SELECT * FROM  SCHEDULE_USER_EMAIL");
                    queryBuilder.Append(";SELECT * FROM  SCHEDULE_REPORTS");
                    strSqlquery = queryBuilder.ToString();

                    break;

                case "GET_SCHDULE_SCHEMA":
                    // Same three tables as GET_SCHDULES, but the reports set comes second as
                    // SELECT * without page descriptions, and the e-mail set comes last.
                    strSqlquery = "SELECT * FROM  SCHEDULE_SETTINGS " + whereCondition + " ;SELECT * FROM  SCHEDULE_REPORTS " + whereCondition + " ;SELECT * FROM  SCHEDULE_USER_EMAIL " + whereCondition;
                    break;
                case "GET_SCHDULE":
                    // Text identical to GET_SCHDULES, so the two names return the same three
                    // result sets.
                    strSqlquery = "SELECT * FROM  SCHEDULE_SETTINGS " + whereCondition + " ;select a.SCHEDULE_ID,a.PAGE_ID,(select PAGE_DESC from SECURITY_PAGES where PAGE_ID=a.PAGE_ID) as PAGE_DESC from SCHEDULE_REPORTS a " + whereCondition + ";SELECT * FROM  SCHEDULE_USER_EMAIL " + whereCondition;
                    break;
                case "GET_SCHDULE_ON_ID":
                    // Same three tables and order as GET_SCHDULE, except that reports are read
                    // with SELECT * instead of the joined page description.
                    strSqlquery = "SELECT * FROM  SCHEDULE_SETTINGS " + whereCondition + " ; select * from SCHEDULE_REPORTS " + whereCondition + ";SELECT * FROM  SCHEDULE_USER_EMAIL " + whereCondition;
                    break;
                case "GET_SCHDULES_GV":
                    // FREQUENCY_TYPE 'Dly' shows as Daily and 'Wly' as Weekly. Every other value,
                    // null included, shows as Monthly. START_FROM begins with EFFECTIVE_DATE in
                    // style 101 (month/day/four-digit year) followed by HOURS and MINUTES.
                    strSqlquery = " SELECT SCHEDULE_ID, (case FREQUENCY_TYPE When 'Dly' then 'Daily' When 'Wly' then 'Weekly' else 'Monthly' end) SCHEDULE_FREQUENCY," +
                                  "SCHEDULE_NAME, (CONVERT(char(10),EFFECTIVE_DATE,101)+' '+ CONVERT(char(10),HOURS,101)+':'+CONVERT(char(10),MINUTES,101)) AS START_FROM, STATUS FROM  SCHEDULE_SETTINGS  " + whereCondition;
                    break;
                case "GET_SCHDULE_USER":
                    // Appends the condition after the table name. An empty condition returns every
                    // recipient.
                    strSqlquery = "SELECT * FROM SCHEDULE_USER_EMAIL " + whereCondition;
                    break;
                case "GET_SCHDULE_REPORTS":
                    // Appends the condition after the table name. An empty condition returns every
                    // scheduled report.
                    strSqlquery = "SELECT * FROM SCHEDULE_REPORTS " + whereCondition;
                    break;

                // page ids and descriptions of the reports in a schedule
                case "GET_SCHEDULE_REPORTS_PAGEID_DESC_BY_SCHEDULEID":
                    // Needs @SCHEDULE_ID. A schedule with no report rows gives an empty result,
                    // not an error.
                    strSqlquery = "SELECT PAGE_DESC,PAGE_ID FROM SECURITY_PAGES WHERE PAGE_ID IN (SELECT PAGE_ID FROM SCHEDULE_REPORTS WHERE SCHEDULE_ID=@SCHEDULE_ID)";
                    break;

                case "GET_USER_CUSTOM_ATTR":
                    // Goes through the builder with a single append. The resulting text is the
                    // same as a direct assignment would give.
                    queryBuilder.Append("SELECT * FROM USER_CUSTMIZED_ATTR " + whereCondition);
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_SCHEDULE_FLTR_DTLS":
                    // Three result sets that all use the same condition, so it should name a
                    // column the three schedule tables share.
                    queryBuilder.Append("SELECT * FROM SCHEDULE_FILTERS " + whereCondition);
                    queryBuilder.Append(";SELECT * FROM SCHEDULE_DOMAINS " + whereCondition);
                    queryBuilder.Append(";SELECT * FROM SCHEDULE_CUSTMIZE_ATTR " + whereCondition);
                    strSqlquery = queryBuilder.ToString();
                    break;

                //schedule service
                case "GET_SHDL_RPT_COUNT":
                    // Counts due schedules with the same filter as the first statement of
                    // GET_SHDL_RPT. For an unchanged table and the same @SCHEDULE_TIME, the count
                    // equals that result set's row count.
                    strSqlquery = "SELECT COUNT(*) FROM RPT_SHCEDULER_SETTINGS WHERE STATUS='T' AND SCHEDULE_TIME<@SCHEDULE_TIME;";
                    break;

                case "GET_SHDL_RPT":
                    // The first result set holds the due schedules: STATUS 'T' with SCHEDULE_TIME
                    // strictly before the bound @SCHEDULE_TIME.
                    queryBuilder.Append("select * from RPT_SHCEDULER_SETTINGS  WHERE STATUS='T' AND SCHEDULE_TIME<@SCHEDULE_TIME");
                    // The second set lists the reports of the due schedules. Reports are matched
                    // to pages through PAGE_CODE rather than PAGE_ID.
                    queryBuilder.Append(";select SCHEDULE_REPORTS.SCHEDULE_ID,SCHEDULE_REPORTS.PAGE_CODE,SECURITY_PAGES.PAGE_ID,SECURITY_PAGES.PAGE_DESC from SCHEDULE_REPORTS,SECURITY_PAGES where  SCHEDULE_ID in (select SCHEDULE_ID from RPT_SHCEDULER_SETTINGS WHERE STATUS='T' AND SCHEDULE_TIME<@SCHEDULE_TIME) and SCHEDULE_REPORTS.PAGE_CODE=SECURITY_PAGES.PAGE_CODE");
                    // The third set holds the recipients of the due schedules. The due filter is
                    // repeated as a subquery, so all three sets refer to the same schedules.
                    queryBuilder.Append(";select * from RPT_USERS where SCHEDULE_ID in (select SCHEDULE_ID from RPT_SHCEDULER_SETTINGS WHERE STATUS='T' AND SCHEDULE_TIME<@SCHEDULE_TIME)");
                    // The fourth set returns every SCHEDULE_FILTERS row unfiltered. Matching
                    // filters to due schedules is left to the reader of the result.
                    queryBuilder.Append(";select * from SCHEDULE_FILTERS");
                    // The fifth set picks attribute columns per due report. When the schedule's
                    // LAST_UPDATE_BY user has any USER_CUSTMIZED_ATTR row for that page, the CASE
                    // yields that user's GUID. Otherwise it yields '1', and the rows stored under
                    // '1' are used.
                    queryBuilder.Append(";SELECT UCA.*,AT.ATTRIBUTE_TEXT,AT.ATTRIBUTE_VALUE FROM USER_CUSTMIZED_ATTR UCA INNER JOIN (SELECT SR.PAGE_CODE,SS.LAST_UPDATE_BY AS USER_GUID,(SELECT PAGE_ID FROM SECURITY_PAGES SP WHERE SP.PAGE_CODE=SR.PAGE_CODE) PAGE_ID FROM SCHEDULE_REPORTS AS SR INNER JOIN RPT_SHCEDULER_SETTINGS AS  SS ON SR.SCHEDULE_ID= SS.SCHEDULE_ID WHERE STATUS='T'  AND  SCHEDULE_TIME<@SCHEDULE_TIME) AS P ON UCA.PAGE_ID=P.PAGE_ID INNER JOIN RPT_ATTRIBUTES AT ON UCA.ATTRIBUTE_ID= AT.ATTRIBUTE_ID  WHERE UCA.USER_GUID =(SELECT CASE WHEN (SELECT COUNT(*) FROM USER_CUSTMIZED_ATTR UA WHERE UA.USER_GUID=P.USER_GUID AND PAGE_ID=P.PAGE_ID)>0 THEN P.USER_GUID ELSE '1' END)");
                    // Sixth and seventh sets: all schedule domains and all SMTP settings,
                    // unfiltered. The batch yields seven result sets in total, in the order
                    // appended.
                    queryBuilder.Append(";select * from SCHEDULE_DOMAINS");
                    queryBuilder.Append(";select * from SCHEDULE_SMTP_SETTINGS");
                    strSqlquery = queryBuilder.ToString();
                    break;
                //mailbox notifier

                case "GET_SHDL_MBOX_COUNT":
                    // Uses the same due filter as the first statement of GET_SHDL_MBOX_RPT: STATUS
                    // '0' and START_TIME before @START_TIME.
                    strSqlquery = "SELECT COUNT(*) FROM MAIL_BOX_NOTIFIER WHERE STATUS='0' AND START_TIME<@START_TIME;";
                    break;

                case "GET_SHDL_MBOX_RPT":
                    // Two result sets: the due mailbox notifier rows, then every SMTP settings
                    // row.
                    queryBuilder.Append("SELECT * FROM MAIL_BOX_NOTIFIER WHERE STATUS='0' AND  START_TIME<@START_TIME");
                    queryBuilder.Append("; select * from SCHEDULE_SMTP_SETTINGS");
                    strSqlquery = queryBuilder.ToString();
                    break;
                //pwd expiry

                case "GET_SHDL_PWD_COUNT":
                    // Uses the same due filter as the first statement of GET_SHDL_PWD_RPT, bound
                    // through @START_TIME.
                    strSqlquery = "SELECT COUNT(*) FROM PWD_EXPIRY_NOTIFIER WHERE STATUS='0' AND START_TIME<@START_TIME;";
                    break;

                case "GET_SHDL_PWD_RPT":
                    // Two result sets: the due password-expiry rows, then every SMTP settings row.
                    queryBuilder.Append("SELECT * FROM PWD_EXPIRY_NOTIFIER WHERE STATUS='0' AND  START_TIME<@START_TIME");
                    queryBuilder.Append("; select * from SCHEDULE_SMTP_SETTINGS");
                    strSqlquery = queryBuilder.ToString();
                    break;

                #endregion

                #region Sys Config  - other Config settings

                case "GET_OTHER_APPCONFIG":
                    // Appends the condition after the table name. An empty condition returns the
                    // whole FW_CONFIG table.
                    strSqlquery = " SELECT * FROM FW_CONFIG " + whereCondition;
                    break;
                case "GET_APPCONFIG_KEYVALUE":
                    // Returns only the VALUE column. The condition is expected to narrow it to the
                    // wanted key.
                    strSqlquery = " SELECT VALUE FROM FW_CONFIG " + whereCondition;
                    break;
                case "GET_FW_CONFIG_UI":
                    // Appends the condition after the table name. An empty condition returns the
                    // whole FW_CONFIG_UI table.
                    strSqlquery = " SELECT * FROM FW_CONFIG_UI " + whereCondition;
                    break;
                #endregion

                #region Password expiry notifier

                case "GET_PWD_EXPIRY":
                    // Appends the condition after the table name. An empty condition returns every
                    // password-expiry notifier.
                    strSqlquery = "SELECT * FROM PWD_EXPIRY_NOTIFIER " + whereCondition;
                    break;
                case "DISP_PWD_EXPIRY":
                    // The join to DOMAIN is written as a predicate. A non-empty condition is
                    // joined to it by AND, and an empty one is replaced by a bare WHERE. Either
                    // way, only notifiers whose DOMAIN_ID matches a domain are returned.
                    strSqlquery = "SELECT * FROM PWD_EXPIRY_NOTIFIER,DOMAIN " + (whereCondition.Length > 0 ? whereCondition + " AND" : "WHERE") + " PWD_EXPIRY_NOTIFIER.DOMAIN_ID=DOMAIN.DOMAIN_ID";
                    break;
                #endregion
                #region Mailbox notifier

                case "GET_MAILBOX_NOTIFIER":
                    // Appends the condition after the table name. An empty condition returns every
                    // mailbox notifier.
                    strSqlquery = "SELECT * FROM MAIL_BOX_NOTIFIER " + whereCondition;
                    break;
                case "DISP_MAILBOX_NOTIFIER":
                    // Same AND/WHERE handling as DISP_PWD_EXPIRY, joining mailbox notifiers to
                    // their domain.
                    strSqlquery = "SELECT * FROM MAIL_BOX_NOTIFIER,DOMAIN " + (whereCondition.Length > 0 ? whereCondition + " AND" : "WHERE") + " MAIL_BOX_NOTIFIER.DOMAIN_ID=DOMAIN.DOMAIN_ID";
                    break;
                case "EDIT_MAILBOX_NOTIFIER":
                    // The join predicate is always added with AND, so this case needs a non-empty
                    // condition to supply the WHERE in front of it.
                    strSqlquery = "SELECT * FROM MAIL_BOX_NOTIFIER,DOMAIN " + whereCondition + " AND MAIL_BOX_NOTIFIER.DOMAIN_ID=DOMAIN.DOMAIN_ID";
                    break;
                #endregion


                case "GET_DASH_ALL_GRAPHS_USR":
                    // Three result sets for the one @user_id: graph settings, groups, then pages.
                    queryBuilder.Append("select * from  DASHBOARD_SETTINGS_NEW where user_id=@user_id;");
                    queryBuilder.Append("select * from dashboard_groups where user_id=@user_id;");
                    queryBuilder.Append("select * from dashboard_pages where user_id=@user_id;");
                    strSqlquery = queryBuilder.ToString();
                    break;
                case "GET_DASH_GRAPHS":
                    // Appends the condition after the table name. An empty condition returns every
                    // graph setting.
                    strSqlquery = "select * from  DASHBOARD_SETTINGS_NEW " + whereCondition;
                    break;
                case "GET_DASH_GRAPHS_USR":
                    // Same table as GET_DASH_GRAPHS, filtered only by @user_id. The where
                    // condition is ignored.
                    strSqlquery = "select * from  DASHBOARD_SETTINGS_NEW where user_id=@user_id";
                    break;
                case "GET_ALL_DASH_GRAPHS":
                    // Two unfiltered result sets: all graph settings, then all page groups.
                    strSqlquery = "select * from  DASHBOARD_SETTINGS_NEW;select * from security_page_groups; ";
                    break;
                case "GET_ALL_DASH_GRAPHS_PAGES":
                    // b.page_code is compared with a.page_id, and @PAGE_ID is compared with
                    // b.parent_id. Both @PAGE_ID and @user_id must be bound.
                    strSqlquery = "select a.page_desc,a.page_id from security_pages a,DASHBOARD_SETTINGS_NEW b where b.page_code=a.page_id and b.parent_id=@PAGE_ID and b.user_id=@user_id";
                    break;
                case "GET_ALL_DASHBOARD_GRPS":
                    // Appends the condition after the table name. An empty condition returns every
                    // dashboard group.
                    strSqlquery = "select * from dashboard_groups " + whereCondition;
                    break;
                case "GET_ALL_DASHBOARD_GRPS_USR":
                    // Filters by @user_id only. The where condition is ignored.
                    strSqlquery = "select * from dashboard_groups where user_id=@user_id ";
                    break;
                case "GET_ALL_DASHBOARD_PAGES":
                    // Appends the condition after the table name. An empty condition returns every
                    // dashboard page.
                    strSqlquery = "select * from dashboard_pages " + whereCondition;
                    break;
                case "GET_ALL_DASHBOARD_PAGES_USR":
                    // Filters by @user_id only. The where condition is ignored.
                    strSqlquery = "select * from dashboard_pages where user_id=@user_id ";
                    break;
                case "GET_ALL_DASHBOARD_PAGES_EDIT":
                    // Reads security_pages rather than a dashboard table, with the condition
                    // choosing the pages.
                    strSqlquery = "select * from security_pages " + whereCondition;
                    break;
                case "GET_DASHBOARD_PAGE_URL":
                    // Builds each URL with the same parent/group rule as QUICK_LINKS, so a page
                    // with a null PARENT_PAGE_ID gets a null URL.
                    strSqlquery = "select PAGE_URL+ '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL from security_pages " + whereCondition;
                    break;
                case "GET_ALL_DASHBOARD_RPT_GRPS":
                    // Filters on the fixed values '4' and 413 and sorts by page_group_dsc in
                    // descending order. It takes no parameters or condition.
                    strSqlquery = "select  * from security_page_groups where parent_page_group_id='4' AND page_group_id<>413 order by page_group_dsc desc";
                    break;
                case "GET_ALL_DASHBOARD_REPORTS":
                    // The condition is appended after the subquery's FROM clause, so it filters
                    // security_page_groups rather than security_pages.
                    strSqlquery = "select * from security_pages where page_group_id in(select page_group_id from security_page_groups  " + whereCondition;
                    break;
                case "GET_PAGE_NAME":
                    // Same text as GET_ALL_DASHBOARD_GRPS: rows of dashboard_groups chosen by the
                    // condition.
                    strSqlquery = "select * from dashboard_groups " + whereCondition;
                    break;

                case "GET_OS_LIST":
                    // Appends the condition after the table name. An empty condition returns every
                    // operating system row.
                    strSqlquery = "SELECT * FROM OPERATING_SYSTEMS " + whereCondition;
                    break;

                case "GET_SUBNET_MASK_ID":
                    // Looks up the mask row by its NET_MASK value, bound as @NET_MASK.
                    strSqlquery = "SELECT * FROM SUBNET_MASK where NET_MASK=@NET_MASK";
                    break;

                case "GET_SUBNET_MASK_ON_ID":
                    // Looks up the mask row by its CIDR value, bound as @CIDR.
                    strSqlquery = "SELECT * FROM SUBNET_MASK where CIDR=@CIDR";
                    break;

                case "GET_SUBNET_MASK":
                    // Appends the condition after the table name. An empty condition returns the
                    // whole SUBNET_MASK table.
                    strSqlquery = "SELECT * FROM SUBNET_MASK " + whereCondition;
                    break;

                case "GET_BLK_USER_SCHEMA":
                    // Appends the condition after the table name. An empty condition returns the
                    // whole BLK_USER_SCHEMA table.
                    strSqlquery = "SELECT * FROM BLK_USER_SCHEMA " + whereCondition;
                    break;
                case "GET_BLK_CONTACT_SCHEMA":
                    // Appends the condition after the table name. An empty condition returns the
                    // whole BLK_CONTACT_SCHEMA table.
                    strSqlquery = "SELECT * FROM BLK_CONTACT_SCHEMA " + whereCondition;
                    break;
                case "GET_DASHBOARD_DTLS":
                    // Reads DASHBOARD_SETTINGS. The next case reads DASHBOARD_SETTINGS_NEW the
                    // same way.
                    strSqlquery = "SELECT * FROM DASHBOARD_SETTINGS " + whereCondition;
                    break;

                // issue #2153273 delegation module
                case "GET_DASHBOARD_DTLS_NEW":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of DASHBOARD_SETTINGS_NEW.
                    strSqlquery = "SELECT * FROM DASHBOARD_SETTINGS_NEW " + whereCondition;
                    break;


                case "GET_ALL_DASHBOARD_STUFF":
                    // Starts an eight-set batch. In order: new graph settings, all pages, old
                    // settings, the user row, domains, domain controllers, quick-link role pages,
                    // then all role pages.
                    queryBuilder.Append("SELECT * FROM DASHBOARD_SETTINGS_NEW WHERE USER_ID=@USER_ID;");
                    queryBuilder.Append("SELECT * FROM SECURITY_PAGES;");
                    // @USER_ID filters both settings tables. @USER_GUID, bound separately, filters
                    // the user row and both role-page sets.
                    queryBuilder.Append("SELECT * FROM DASHBOARD_SETTINGS WHERE USER_ID=@USER_ID;");
                    queryBuilder.Append("SELECT * FROM SECURITY_USERS WHERE USER_GUID=@USER_GUID;");
                    // The one condition filters both DOMAIN and DOMAIN_CTRL, so it should name a
                    // column they share, such as DOMAIN_ID.
                    queryBuilder.Append("SELECT * FROM DOMAIN " + whereCondition + ";SELECT * FROM DOMAIN_CTRL " + whereCondition+ ";");
                    // The leading semicolon follows the one at the end of the previous append,
                    // leaving an empty statement between them. That produces no result set of its
                    // own.
                    queryBuilder.Append(";SELECT DISTINCT SECURITY_PAGES.PAGE_NAME,SECURITY_PAGES.IS_MENU_IND,SECURITY_PAGES.IS_TREE_IND,SECURITY_PAGES.PARENT_PAGE_ID,SECURITY_PAGES.SORT_ORDER, SECURITY_PAGES.PAGE_DESC,PAGE_URL + '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL, SECURITY_PAGES.PAGE_ID, SECURITY_ROLE_PAGES.PERMISSION_CODE ");
                    queryBuilder.Append(" from SECURITY_PAGES, SECURITY_ROLE_PAGES, SECURITY_USERS where SECURITY_ROLE_PAGES.ROLE_ID = SECURITY_USERS.ROLE_ID ");
                    // This seventh set is the role-page query of SECURITY_ROLEPAGES narrowed to
                    // quick links. The eighth set below is the same query without that filter.
                    queryBuilder.Append(" and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_USERS.USER_GUID = @USER_GUID AND IS_QUICK_LINK='Y'");
                    queryBuilder.Append(";SELECT DISTINCT SECURITY_PAGES.PAGE_NAME,SECURITY_PAGES.IS_MENU_IND,SECURITY_PAGES.IS_TREE_IND,SECURITY_PAGES.PARENT_PAGE_ID,SECURITY_PAGES.SORT_ORDER, SECURITY_PAGES.PAGE_DESC,PAGE_URL + '?ParentPageId=' + CAST(PARENT_PAGE_ID AS VARCHAR) +'&PageGroupId=' + CAST(SECURITY_PAGES.PAGE_GROUP_ID AS VARCHAR) AS PAGE_URL, SECURITY_PAGES.PAGE_ID, SECURITY_ROLE_PAGES.PERMISSION_CODE ");
                    queryBuilder.Append(" from SECURITY_PAGES, SECURITY_ROLE_PAGES, SECURITY_USERS where SECURITY_ROLE_PAGES.ROLE_ID = SECURITY_USERS.ROLE_ID ");
                    // The last set repeats the SECURITY_ROLEPAGES text, so the user's full page
                    // list and permissions come back alongside the quick links.
                    queryBuilder.Append(" and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_PAGES.PAGE_ID = SECURITY_ROLE_PAGES.PAGE_ID and SECURITY_USERS.USER_GUID = @USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;
                //Work flow DashBoard
                case "GET_WF_DASHBOARD_STUFF":
                    // Each branch is a COUNT(*) without GROUP BY, so it always gives exactly one
                    // row, with 0 when nothing matches. UNION ALL therefore returns six rows, one
                    // per label, and every URL is '#'.
                    queryBuilder.Append(" select 'Users' as PAGE_NAME, count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE  REQUEST_DESCRIPTION IN ('CREATE_USER','DEPROVISION') AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED') union All ");
                    queryBuilder.Append(" select 'Groups' as PAGE_NAME, count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE REQUEST_DESCRIPTION='CREATE_GROUP' AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED') union All ");
                    // A row counts here when its REQUEST_TYPE is COMPUTER or OU, whatever its
                    // description, as long as it is not executed or rejected.
                    queryBuilder.Append(" select 'Deleted Objects' as PAGE_NAME, count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE (REQUEST_TYPE='COMPUTER' OR REQUEST_TYPE='OU') AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED') union All ");
                    queryBuilder.Append(" select 'Deleted Users' as PAGE_NAME,  count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE REQUEST_TYPE='USER' AND REQUEST_DESCRIPTION='DELETE_USER' AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED') union All ");
                    queryBuilder.Append(" select 'Deleted Groups' as PAGE_NAME, count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE REQUEST_TYPE='GROUP' AND REQUEST_DESCRIPTION='DELETE_GROUP' AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED') union All ");
                    queryBuilder.Append(" select 'Group Membership' as PAGE_NAME, count(*) as TOTAL_COUNT,'#' as URL from WORK_FLOW WHERE REQUEST_TYPE='TEMP_GROUP' AND REQUEST_DESCRIPTION='TEMP_GRP_MEMSHIP' AND REQUEST_STATUS NOT IN ('EXECUTED','REJECTED')");
                    strSqlquery = queryBuilder.ToString();
                    break;
                // issue #2153273 delegation module
                case "GET_WF_DASHBOARD_STUFF_NEW":
                    // Five single-row counts over WORKFLOW. The first counts every step except '4'
                    // and '5'. The rest count steps '1', '2', '3' and '4' one each. Each row
                    // carries a fixed page URL.
                    queryBuilder.Append("  select 'All Requests' as PAGE_NAME, count(*) as TOTAL_COUNT,'WorkFlow/RequestsForAction.aspx?ParentPageId=70104' as URL from WORKFLOW WHERE   WORKFLOW_STEP NOT IN ('4','5') union All  ");
                    queryBuilder.Append(" select 'Requests For Review' as PAGE_NAME, count(*) as TOTAL_COUNT,'WorkFlow/RequestsForAction.aspx?ParentPageId=70105' as URL from WORKFLOW WHERE   WORKFLOW_STEP ='1' union All ");
                    queryBuilder.Append(" select 'Requests For Approve' as PAGE_NAME, count(*) as TOTAL_COUNT,'WorkFlow/RequestsForAction.aspx?ParentPageId=70106' as URL from WORKFLOW WHERE   WORKFLOW_STEP ='2' union All  ");
                    queryBuilder.Append(" select 'Requests For Commit' as PAGE_NAME, count(*) as TOTAL_COUNT,'WorkFlow/RequestsForAction.aspx?ParentPageId=70107' as URL from WORKFLOW WHERE  WORKFLOW_STEP ='3' union All ");
                    queryBuilder.Append(" select 'Completed Requests' as PAGE_NAME, count(*) as TOTAL_COUNT,'WorkFlow/RequestsCompleted.aspx?ParentPageId=70108' as URL from WORKFLOW WHERE  WORKFLOW_STEP ='4' ");
                    strSqlquery = queryBuilder.ToString();
                    break;
                case "GET_AD_OBJECT_DELETE":
                    strSqlquery = "SELECT * FROM AD_OBJECT_DELETE " + whereCondition;
                    break;

                case "FOREIGN_KEY_RELATIONS":
                    // Reads SQL Server's catalog views and returns one row per column of each
                    // foreign key. A key spanning two columns therefore appears twice under the
                    // same ForeignKey name.
                    queryBuilder.Append("SELECT f.name AS ForeignKey,");
                    queryBuilder.Append(" OBJECT_NAME(f.parent_object_id) AS TableName,");
                    queryBuilder.Append(" COL_NAME(fc.parent_object_id,");
                    queryBuilder.Append(" fc.parent_column_id) AS ColumnName,");
                    queryBuilder.Append(" OBJECT_NAME (f.referenced_object_id) AS ReferenceTableName,");
                    queryBuilder.Append(" COL_NAME(fc.referenced_object_id,");
                    queryBuilder.Append(" fc.referenced_column_id) AS ReferenceColumnName");
                    queryBuilder.Append(" FROM sys.foreign_keys AS f");
                    queryBuilder.Append(" INNER JOIN sys.foreign_key_columns AS fc");
                    queryBuilder.Append(" ON f.OBJECT_ID = fc.constraint_object_id");
                    strSqlquery = queryBuilder.ToString();
                    break;

                //#2150523 - Adding new Exchange server feature
                case "GET_OUTLOOK_SRVR":
                    // Filters by @DOMAIN_ID only. The where condition is ignored.
                    queryBuilder.Append("SELECT * FROM OUTLOOK_SRVR_CONFIG WHERE DOMAIN_ID=@DOMAIN_ID");
                    strSqlquery = queryBuilder.ToString();
                    break;
                case "GET_EXCH_SRVRS":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of EXCHANGE_SERVERS.
                    strSqlquery = "SELECT * FROM EXCHANGE_SERVERS " + whereCondition;
                    break;
                case "GET_AD_OBJECT_OPERATION":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of AD_OBJECT_OPERATION.
                    strSqlquery = "SELECT * FROM AD_OBJECT_OPERATION " + whereCondition;
                    break;

                case "GET_RPT_ATTR":
                    // Appends the condition after the table name. An empty condition returns every
                    // report attribute.
                    strSqlquery = "SELECT * FROM RPT_ATTRIBUTES " + whereCondition;
                    break;
                case "GET_RPT_MAP_ATTR":
                    // Appends the condition after the table name. An empty condition returns every
                    // mapped attribute.
                    strSqlquery = "SELECT * FROM RPT_MAPPED_ATTRIBUTES " + whereCondition;
                    break;
                case "GET_RPT_CUST_ATTR":
                    // Same table and condition handling as GET_USER_CUSTOM_ATTR, assigned directly
                    // instead of through the builder.
                    strSqlquery = "SELECT * FROM USER_CUSTMIZED_ATTR " + whereCondition;
                    break;
                case "GET_SCH_ATTR":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of RPT_SCH_ATTR.
                    strSqlquery = "SELECT * FROM RPT_SCH_ATTR " + whereCondition;
                    break;
                case "GET_MAX_ATTRIBUTE_ID":
                    // MAX over an empty table still returns one row, holding null.
                    strSqlquery = "SELECT MAX(ATTRIBUTE_ID) from RPT_ATTRIBUTES";
                    break;

                //Executive summary report
                case "GET_RPT_TEMP_USERS":
                    // In a UNION, column names come from the first SELECT. Both groups and users
                    // therefore arrive as OBJECT_NAME and OBJECT_PATH, and the second branch's
                    // aliases have no effect.
                    strSqlquery = "select  AD_GROUP.GROUP_NAME as OBJECT_NAME, AD_GROUP.GROUP_GUID as OBJECT_PATH from AD_GROUP where GROUP_STATUS='CREATED' AND IS_TEMP=1 UNION select AD_USER.USER_NAME  as ObjectName, AD_USER.USER_GUID AS ObjectPath FROM AD_USER WHERE USER_STATUS='CREATED' AND IS_TEMP=1";
                    break;

                //AD caching
                case "GET_USER_CUST_ATTR":
                    // The first result set holds the attributes mapped to @PAGE_ID that this
                    // @USER_GUID has not customised. NOT EXISTS removes each one the user already
                    // has.
                    queryBuilder.Append("SELECT  A. ATTRIBUTE_ID ,ATTRIBUTE_TEXT,ATTRIBUTE_VALUE FROM  RPT_ATTRIBUTES ,");
                    queryBuilder.Append("(SELECT ATTRIBUTE_ID  FROM RPT_MAPPED_ATTRIBUTES B ");
                    queryBuilder.Append("WHERE  B.PAGE_ID=@PAGE_ID AND NOT EXISTS ");
                    queryBuilder.Append("(SELECT 1  FROM USER_CUSTMIZED_ATTR C WHERE C.ATTRIBUTE_ID= B.ATTRIBUTE_ID AND C.PAGE_ID=@PAGE_ID AND C.USER_GUID=@USER_GUID)");
                    queryBuilder.Append(")A WHERE A.ATTRIBUTE_ID = RPT_ATTRIBUTES.ATTRIBUTE_ID");
                    // The second result set holds the attributes the user has customised for the
                    // page. For one page and user, the two sets together cover mapped and
                    // customised attributes with no overlap.
                    queryBuilder.Append(";SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE ");
                    queryBuilder.Append("FROM USER_CUSTMIZED_ATTR C,RPT_ATTRIBUTES A ");
                    queryBuilder.Append("WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND PAGE_ID=@PAGE_ID AND USER_GUID=@USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "REPORT_BASE":
                    // Walks two levels up from the page with @PAGE_CODE. The first branch finds
                    // the grandparent: the inner query takes the parent's PARENT_PAGE_ID, and the
                    // outer join fetches that page.
                    queryBuilder.Append("SELECT b.PAGE_ID, b.PAGE_CODE,b.PAGE_DESC,b.PAGE_GROUP_ID,b.PAGE_TYPE,b.PARENT_PAGE_ID ");
                    queryBuilder.Append("FROM SECURITY_PAGES b INNER JOIN ( ");
                    queryBuilder.Append("SELECT b.PARENT_PAGE_ID ");
                    queryBuilder.Append("FROM SECURITY_PAGES b INNER JOIN SECURITY_PAGES a ");
                    queryBuilder.Append("ON b.PAGE_ID = a.PARENT_PAGE_ID AND a.PAGE_CODE =@PAGE_CODE");
                    queryBuilder.Append(")xx ");
                    queryBuilder.Append("ON b.PAGE_ID = xx.PARENT_PAGE_ID ");
                    // The second branch returns the direct parent of the page with that code.
                    queryBuilder.Append("UNION ");
                    queryBuilder.Append("SELECT b.PAGE_ID, b.PAGE_CODE,b.PAGE_DESC,b.PAGE_GROUP_ID,b.PAGE_TYPE,b.PARENT_PAGE_ID ");
                    queryBuilder.Append("FROM SECURITY_PAGES b INNER JOIN SECURITY_PAGES a ");
                    queryBuilder.Append("ON b.PAGE_ID = a.PARENT_PAGE_ID AND a.PAGE_CODE =@PAGE_CODE ");
                    // The third branch returns the page itself. For a page 30 under 20 under 10,
                    // the result is rows 10, 20 and 30. A page with no parent yields only itself,
                    // and UNION drops any repeats.
                    queryBuilder.Append("UNION ");
                    queryBuilder.Append("SELECT PAGE_ID, PAGE_CODE,PAGE_DESC,PAGE_GROUP_ID,PAGE_TYPE,PARENT_PAGE_ID ");
                    queryBuilder.Append("FROM SECURITY_PAGES WHERE PAGE_CODE =@PAGE_CODE");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_AD_USERS":
                    // The comma joins behave as inner joins. A user whose DOMAIN_ID has no domain,
                    // or whose LAST_UPDT_BY matches no security user, is left out. LAST_UPDT_BY
                    // comes back as that updater's USER_NAME.
                    queryBuilder.Append("SELECT A.USER_ID,A.USER_NAME,A.USER_STATUS,A.EXPIREDATE,A.EFFECTEDDATE,A.LAST_UPDT_DATE,");
                    queryBuilder.Append("A.IS_TEMP,A.CONTAINER,A.DOMAIN_ID,D.FRNDLY_DOMAIN_NAME,S.USER_NAME AS LAST_UPDT_BY ");
                    queryBuilder.Append("FROM AD_USER A,DOMAIN D,SECURITY_USERS S ");
                    queryBuilder.Append("WHERE A.DOMAIN_ID=D.DOMAIN_ID AND A.LAST_UPDT_BY=S.USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;
                // issue #2152514 getting the naming formats for the ADCN module
                case "GET_NAMING_FORMATS":
                    // As in GET_AD_USERS, LAST_UPDT_BY is replaced by the updater's user name.
                    // Formats whose updater has no SECURITY_USERS row are dropped.
                    queryBuilder.Append("SELECT A.FORMAT_ID,A.FORMAT_NAME,A.FORMAT_VALUE,A.FORMAT_DESC,A.FIRST_PART,A.SECOND_PART,A.THIRD_PART");
                    queryBuilder.Append(",A.SEPARATOR1,A.SEPARATOR2,A.FIRST_NOC,A.SECOND_NOC,A.THIRD_NOC,A.LAST_UPDT_DATE");
                    queryBuilder.Append(",S.USER_NAME AS LAST_UPDT_BY FROM NAMING_FORMATS A,SECURITY_USERS S WHERE A.LAST_UPDT_BY=S.USER_GUID");
                    strSqlquery = queryBuilder.ToString();
                    break;

                //Permission filters
                //UI Filters for reports
                case "GET_REPORT_FILTER":
                    // Filters by @REPORT_CODE only. The where condition is ignored.
                    strSqlquery = "SELECT * FROM REPORT_FILTER WHERE REPORT_CODE=@REPORT_CODE ";
                    break;
                case "GET_REPORT_DESC":
                    // Needs @PAGE_ID and returns only PAGE_DESC, so an unknown id gives no row.
                    strSqlquery = " SELECT PAGE_DESC FROM SECURITY_PAGES WHERE PAGE_ID=@PAGE_ID ";
                    break;
                case "GET_REPORT_ID":
                    // Maps @PAGE_CODE to PAGE_ID. GET_PAGE_CODE below does the reverse lookup.
                    strSqlquery = "SELECT PAGE_ID FROM SECURITY_PAGES WHERE PAGE_CODE=@PAGE_CODE";
                    break;
                case "GET_PAGE_CODE":
                    // Maps @PAGE_ID to PAGE_CODE, the reverse of GET_REPORT_ID.
                    strSqlquery = "SELECT PAGE_CODE FROM SECURITY_PAGES WHERE PAGE_ID=@PAGE_ID";
                    break;
                case "GET_REPORT_ATTRIBUTES":
                    // The attributes @USER_GUID has customised for @PAGE_ID, whatever their
                    // ATTRIBUTE_TARGET.
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM USER_CUSTMIZED_ATTR C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND PAGE_ID=@PAGE_ID AND USER_GUID=@USER_GUID";
                    break;
                case "GET_REPORT_ATTR_NORMAL":
                    // Keeps attributes whose target is not '--'. GET_REPORT_ATTR_SPECIAL keeps
                    // those equal to '--'. An attribute with a null target matches neither,
                    // because both comparisons are unknown.
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM USER_CUSTMIZED_ATTR C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND  A.ATTRIBUTE_TARGET != '--' AND PAGE_ID=@PAGE_ID AND USER_GUID=@USER_GUID";
                    break;
                case "GET_REPORT_ATTR_SPECIAL":
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM USER_CUSTMIZED_ATTR C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID  AND  A.ATTRIBUTE_TARGET = '--' AND PAGE_ID=@PAGE_ID AND USER_GUID=@USER_GUID";
                    break;
                case "GET_REPORT_FILTER_PARAMS":
                    // The subquery is compared with =. If more than one REPORT_FILTER row has the
                    // code, SQL Server raises an error. If none has it, the result is empty.
                    strSqlquery = "SELECT * FROM REPORT_FILTER_PARAMETERS where FILTER_ID=(Select FILTER_ID from REPORT_FILTER where REPORT_CODE=@REPORT_CODE)";
                    break;
                case "GET_REPORT_SAVED_DATA":
                    // Four result sets for the one @RPT_SAVED_FILTER_ID: the saved filter, its
                    // domains, its parameter values with control types, then its column options.
                    queryBuilder.Append("SELECT * from  RPT_SAVED_FILTERS where RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID");
                    queryBuilder.Append(" ; SELECT * from  RPT_SAVED_DOMAINS where RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID");
                    queryBuilder.Append(" ; SELECT RFP.FILTER_PARAMETER_ID,RSFP.UI_PARAM_VALUE,RFP.FILTER_CONTROL_TYPE, RSFP.PARAM_VALUE FROM RPT_SAVED_FILTER_PARAMS RSFP INNER JOIN REPORT_FILTER_PARAMETERS RFP ON RSFP.FILTER_PARAMETER_ID=RFP.FILTER_PARAMETER_ID  where RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID");
                    queryBuilder.Append(" ; SELECT * from RPT_SAVED_COLUMN_OPTIONS where RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_DOMAIN_CUSTATTR":
                    // Groups by ATTR_NAME and takes MAX of each other column separately. The
                    // values in one output row can therefore come from different source rows. The
                    // condition sits before GROUP BY, so it acts as a WHERE, not a HAVING.
                    strSqlquery = " SELECT ATTR_NAME, MAX(CUSTATTR_ID) AS CUSTATTR_ID,MAX(DOMAIN_ID) AS DOMAIN_ID,MAX(ATTR_TYPE) AS ATTR_TYPE, MAX(ATTR_DATA_TYPE) AS ATTR_DATA_TYPE,MAX(CLASS_NAME) AS CLASS_NAME,MAX(MINIMUM) AS MINIMUM,MAX(MAXIMUM) AS MAXIMUM FROM CUSTOM_ATTRIBUTES " + whereCondition + " GROUP BY ATTR_NAME ";
                    break;
                #region "Workflow"

                case "GET_WORKFLOW_CONFIG":
                    // Appends the condition after the table name. An empty condition returns every
                    // workflow configuration row.
                    strSqlquery = " SELECT * FROM WORKFLOW_CONFIGURATION " + whereCondition;
                    break;

                case "GET_WORKFLOW_USERS":
                    // Appends the condition after the table name. An empty condition returns every
                    // workflow user.
                    strSqlquery = " SELECT * FROM WORKFLOW_USERS " + whereCondition;
                    break;

                case "GET_WF_USER_NAMES":
                    strSqlquery = " SELECT wf.*, (d.DOMAIN_NAME+'\\'+sec.USER_NAME) AS 'USER_NAME' FROM WORKFLOW_USERS wf, SECURITY_USERS sec, DOMAIN d " + whereCondition;
                    break;

                case "GET_WF_SEC_USERS":
                    // Builds the same DOMAIN\USER form. The condition must link SU to D, or every
                    // user is paired with every domain.
                    strSqlquery = " SELECT SU.USER_GUID,(D.DOMAIN_NAME+'\\'+SU.USER_NAME) AS 'USER_NAME' FROM SECURITY_USERS SU, DOMAIN D " + whereCondition;
                    break;

                //Mail templates
                case "GetMailTemplate":
                    // Returns every template in SORT_ORDER. The where condition is ignored.
                    strSqlquery = "SELECT * FROM MAIL_TEMPLATES ORDER BY SORT_ORDER ";
                    break;

                case "GET_MAILTEMPL_DTLS":
                    // The condition goes after the inner join, so it may name columns of either
                    // table.
                    strSqlquery = " SELECT  MAIL_TMPLT_DETAILS.MAIL_CONTENT,  MAIL_TMPLT_DETAILS.MAIL_SUBJECT FROM MAIL_TEMPLATES INNER JOIN MAIL_TMPLT_DETAILS ON MAIL_TEMPLATES.MAIL_TEMPLT_ID = MAIL_TMPLT_DETAILS.MAIL_TEMPLT_ID " + whereCondition;
                    break;

                case "GET_MAILTEMPL_ALL":
                    // Two result sets with the same condition, so it should name a column both
                    // tables share, such as MAIL_TEMPLT_ID.
                    queryBuilder.Append(" SELECT * FROM MAIL_TEMPLATES " + whereCondition);
                    queryBuilder.Append("; SELECT * FROM MAIL_TMPLT_DETAILS " + whereCondition);
                    strSqlquery = queryBuilder.ToString();
                    break;

                //Workflow - GPO ACL management
                case "GET_GPOSECURITY_GPO":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of GPO_APP_SECURITY.
                    strSqlquery = "select * from GPO_APP_SECURITY " + whereCondition;
                    break;


                case "GET_SECURITY_ROLES":
                    // Appends the condition after the table name. An empty condition returns every
                    // role.
                    strSqlquery = "Select * from SECURITY_ROLES " + whereCondition;
                    break;

                //Notification module
                case "GET_NOTIFY_ID":
                    // Same text as GET_NOTIFY_CONFIG, so both names give the same rows for the
                    // same condition.
                    strSqlquery = " SELECT * FROM WF_NOTIFICATION_CONFIG " + whereCondition;
                    break;

                case "GET_NOTIFY_CONFIG":
                    strSqlquery = " SELECT * FROM WF_NOTIFICATION_CONFIG " + whereCondition;
                    break;

                case "GET_FW_CONFIG":
                    // Filters by @CONFIG_TYPE only. The where condition is ignored.
                    strSqlquery = " SELECT * FROM FW_CONFIG WHERE CONFIG_TYPE=@CONFIG_TYPE ";
                    break;

                case "GET_FWCONFIG_VALUE":
                    // Returns only CONFIG_VALUE. The condition is expected to pick the entry.
                    strSqlquery = " SELECT CONFIG_VALUE FROM FW_CONFIG " + whereCondition;
                    break;
                case "GET_NOTIFY_EMAIL":
                    // Appends the condition after the table name. An empty condition returns every
                    // notification e-mail.
                    strSqlquery = " SELECT * FROM WF_NOTIFICATION_EMAIL " + whereCondition;
                    break;

                case "GET_NOTIFY_DATA":
                    // Three result sets: the configuration row matched by both @NOTIFICATION_TYPE
                    // and @NOTIFICATION_ID, then its contributors and its e-mails matched by id
                    // alone.
                    queryBuilder.Append(" SELECT * FROM WF_NOTIFICATION_CONFIG WHERE NOTIFICATION_TYPE=@NOTIFICATION_TYPE AND NOTIFICATION_ID=@NOTIFICATION_ID");
                    queryBuilder.Append(" ;SELECT * FROM WF_NOTIFICATION_CONTRIBUTER WHERE NOTIFICATION_ID=@NOTIFICATION_ID");
                    queryBuilder.Append(" ;SELECT * FROM WF_NOTIFICATION_EMAIL WHERE NOTIFICATION_ID=@NOTIFICATION_ID ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_CONTRIBUTER_TYPE":
                    // Returns only CONTRIBUTER_TYPE for the rows the condition selects.
                    strSqlquery = " SELECT CONTRIBUTER_TYPE FROM WF_NOTIFICATION_CONTRIBUTER " + whereCondition;
                    break;

                case "GET_NOTIFY_DTLS":
                    // Returns only NOTIFICATION_TYPE for the rows the condition selects.
                    strSqlquery = " select NOTIFICATION_TYPE from WF_NOTIFICATION_CONFIG " + whereCondition;
                    break;

                //Delegation templates
                case "GET_TEMPLATE_DETAILS":
                    // Appends the condition after the table name. An empty condition returns every
                    // delegation template.
                    strSqlquery = " select * from OU_DELEGATION_TMPLT " + whereCondition;
                    break;

                case "GET_TEMPLATE":
                    // Returns only TEMPLATE_DESC and TEMPLATE_ID for the rows the condition
                    // selects.
                    strSqlquery = " select TEMPLATE_DESC,TEMPLATE_ID from OU_DELEGATION_TMPLT " + whereCondition;
                    break;

                case "GET_SEC_USER_ROLE":
                    // Lists the users holding @ROLE_ID with their domain name. Users whose
                    // DOMAIN_ID matches no domain are left out by the inner join.
                    strSqlquery = "(SELECT SU.USER_GUID,SU.USER_NAME,D.DOMAIN_NAME,SU.CREATED_DATE,SU.LAST_UPDT_DATE from SECURITY_USER_ROLES SUR INNER JOIN SECURITY_USERS SU ON SU.USER_GUID=SUR.USER_GUID INNER JOIN DOMAIN D on d.DOMAIN_ID=SU.DOMAIN_ID where SUR.ROLE_ID= @ROLE_ID )";
                    break;

                case "GET_NAME":
                    // The two tables are comma-listed with no join, so the condition must relate S
                    // and W.
                    strSqlquery = " select S.USER_GUID from SECURITY_USERS S, WORKFLOW_USERS W " + whereCondition;
                    break;

                #endregion
                #region "WFM ROBO REQUEST MODULE"
                //Robo Request Module
                //issue #2153163
                //FOR GETTING THE REQUESTS BASED ON STATUS,CATEGORY,ACTION,CRITERIA AND FREQUENCY.
                case "GET_ROBO_SCHEDULE_DATA":
                    // The inner joins drop any request that lacks a frequency, filter, category,
                    // action, criteria or creator row. DISTINCT folds the repeats caused by
                    // several filter rows per request. SCHEDULE_TIME is not zero-padded: HOURS 9
                    // and MINUTES 5 give '9:5'.
                    strSqlquery = "select DISTINCT RR.WF_ROBO_REQ_ID AS SCHEDULE_ID,RR.REQ_NAME AS SCHEDULE_NAME,(CAST(HOURS AS varchar(5))+ ':' +CAST(MINUTES AS varchar(5))) AS SCHEDULE_TIME,convert(varchar, RFR.EFFECTIVE_DATE, 106) AS START_FROM,RFR.FREQUENCY_TYPE AS SCHEDULE_FREQUENCY,RR.STATUS AS STATUS,LC.CATEGORY_DESC  AS REQ_CATEGORY,LC2.CATEGORY_DESC AS REQ_ACTION,LAV.CODE AS REQ_CRITERIA,HOURS AS HOURS,MINUTES AS MINUTES,RR.DOMAIN_ID AS DOMAIN_ID,RR.REQ_CRITERIA_FILTER,RR.PASSWORD AS PASSWORD,RR.CREATED_BY,SU.USER_NAME AS CREATEDBY_NAME from WF_ROBO_REQUESTS AS RR INNER JOIN WF_ROBO_REQ_FREQUENCY RFR ON RR.WF_ROBO_REQ_ID=RFR.WF_ROBO_REQ_ID INNER JOIN WF_ROBO_REQ_FILTER AS RFL ON RR.WF_ROBO_REQ_ID=RFL.WF_ROBO_REQ_ID INNER JOIN ROBOREQUEST_CATEGORY LC ON RR.REQ_CATEGORY=LC.CATEGORY_ID INNER JOIN ROBOREQUEST_CATEGORY LC2 ON RR.REQ_ACTION=LC2.CATEGORY_ID INNER JOIN  ROBOREQUEST_ATTR_VALUES LAV ON RR.REQ_CRITERIA=LAV.ATTRIBUTE_ID INNER JOIN SECURITY_USERS SU ON RR.CREATED_BY=SU.USER_GUID " + whereCondition;
                    break;

                case "GET_ROBO_SCHEDULE_VALUES":
                    // Binding @WF_ROBO_REQ_ID to null returns every request in all three sets,
                    // while binding an id narrows each set to that request. The sets come back in
                    // order: requests, frequencies, filters.
                    queryBuilder.Append("       Select * from WF_ROBO_REQUESTS where @WF_ROBO_REQ_ID IS NULL OR WF_ROBO_REQ_ID=@WF_ROBO_REQ_ID ");
                    queryBuilder.Append("  ;Select * from WF_ROBO_REQ_FREQUENCY where @WF_ROBO_REQ_ID IS NULL OR WF_ROBO_REQ_ID=@WF_ROBO_REQ_ID ");
                    queryBuilder.Append("  ;Select * from WF_ROBO_REQ_FILTER where @WF_ROBO_REQ_ID IS NULL OR WF_ROBO_REQ_ID=@WF_ROBO_REQ_ID  ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_ROLENAME":
                    // Returns only ROLE_NAME for the rows the condition selects.
                    strSqlquery = "SELECT ROLE_NAME FROM SECURITY_ROLES " + whereCondition;
                    break;

                case "GET_ROLE":
                    strSqlquery = "SELECT ROLE_NAME FROM SECURITY_USER_ROLES " + whereCondition;
                    break;

                case "GET_ROLE_USER_DATA":
                    // Same rows as GET_SEC_USERS for the same condition, apart from the leading
                    // space in the text.
                    strSqlquery = " SELECT * FROM SECURITY_USERS " + whereCondition;
                    break;
                #endregion

                case "GET_CUSTOM_ATTRIBUTES":
                    // Returns the name, id, data type and bounds of each custom attribute the
                    // condition selects.
                    strSqlquery = "SELECT ATTR_NAME, CUSTATTR_ID, ATTR_DATA_TYPE, MINIMUM, MAXIMUM from CUSTOM_ATTRIBUTES " + whereCondition;
                    break;

                case "GET_DEFAULT_RPT_SETTINGS":
                    // Appends the condition after the table name. An empty condition returns every
                    // default report setting.
                    strSqlquery = " SELECT * FROM DEFAULT_REPORT_SETTINGS " + whereCondition;
                    break;

                case "GET_SEARCH_FILTERS":
                    // Appends the condition after the table name. An empty condition returns every
                    // search filter.
                    strSqlquery = " SELECT * FROM SEARCH_FILTERS " + whereCondition;
                    break;
                case "GET_EMPTY_ATTR_LIST":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of RPT_EMPTY_ATTRIBUTES.
                    strSqlquery = " SELECT * FROM RPT_EMPTY_ATTRIBUTES " + whereCondition;
                    break;
                case "GET_ACL_PERMISSIONS":
                    // Appends the condition after the table name. An empty condition returns every
                    // ACL permission row.
                    strSqlquery = " SELECT * FROM ACL_PERMISSIONS " + whereCondition;
                    break;

                case "GET_LEFT_HD_USER_NAME":
                    // Users not holding @ROLE_ID. GET_RIGHT_HD_USER_NAME returns those holding it,
                    // so for one role the two lists split all users, apart from USER_GUID '1',
                    // which both exclude.
                    strSqlquery = "SELECT DISTINCT(s.USER_GUID),s.USER_NAME FROM SECURITY_USERS S WHERE  s.USER_GUID NOT IN (SELECT s.USER_GUID FROM SECURITY_USERS S INNER JOIN SECURITY_USER_ROLES UR ON S.USER_GUID=UR.USER_GUID WHERE UR.ROLE_ID = @ROLE_ID) AND s.USER_GUID!='1'";
                    break;
                case "GET_RIGHT_HD_USER_NAME":
                    strSqlquery = "SELECT DISTINCT(s.USER_GUID),s.USER_NAME FROM SECURITY_USERS S WHERE  s.USER_GUID  IN (SELECT s.USER_GUID FROM SECURITY_USERS S INNER JOIN SECURITY_USER_ROLES UR ON S.USER_GUID=UR.USER_GUID WHERE UR.ROLE_ID = @ROLE_ID) AND s.USER_GUID!='1'";
                    break;
                case "GET_RIGHT_HD_ALL_USERS":
                    // Returns the raw role-membership rows for @ROLE_ID, again without USER_GUID
                    // '1'.
                    strSqlquery = "SELECT * FROM SECURITY_USER_ROLES  WHERE ROLE_ID = @ROLE_ID AND USER_GUID!='1'";
                    break;

                #region "Workflow"
                case "GET_WF_UPDATE_ATTRIBUTES":
                    // Three result sets for one @WORKFLOW_ID: the workflow, its objects, then the
                    // attributes of those objects.
                    queryBuilder.Append(" SELECT * FROM WORKFLOW WHERE WORKFLOW_ID=@WORKFLOW_ID ");
                    queryBuilder.Append("; SELECT * FROM WORKFLOW_OBJECTS WHERE WORKFLOW_ID=@WORKFLOW_ID ");
                    queryBuilder.Append("; SELECT * FROM WF_OBJECT_ATTRIBUTES WHERE OBJECT_ID IN(SELECT OBJECT_ID FROM WORKFLOW_OBJECTS WHERE WORKFLOW_ID=@WORKFLOW_ID) ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_WF_UPDATE_VIEWDTLS":
                    // The RIGHT JOIN keeps every object attribute even when RPT_ATTRIBUTES has no
                    // match. The name then falls back to WOA.ATTRIBUTE_NAME, and a null value
                    // falls back to ATTRIBUTE_SPL_VALUE. The = subquery raises an error if the
                    // workflow has more than one object.
                    strSqlquery = "SELECT RA.ATTRIBUTE_TEXT,RA.ATTRIBUTE_VALUE AS ATTR_NAME, WOA.OBJECT_ATTRIBUTE_ID, WOA.ATTR_DATA_TYPE, (CASE WHEN RA.ATTRIBUTE_TEXT IS NULL THEN WOA.ATTRIBUTE_NAME ELSE RA.ATTRIBUTE_TEXT END) AS ATTRIBUTE_NAME, (CASE WHEN WOA.ATTRIBUTE_VALUE IS NULL THEN WOA.ATTRIBUTE_SPL_VALUE ELSE WOA.ATTRIBUTE_VALUE END) AS ATTRIBUTE_VALUE FROM RPT_ATTRIBUTES RA RIGHT JOIN WF_OBJECT_ATTRIBUTES WOA ON RA.ATTRIBUTE_VALUE=WOA.ATTRIBUTE_NAME WHERE WOA.OBJECT_ID=(SELECT OBJECT_ID FROM WORKFLOW_OBJECTS WHERE WORKFLOW_ID=@WORKFLOW_ID)";
                    break;
                case "GET_WF_OBJECT_ATTRSPL_VALUE":
                    // Returns only ATTRIBUTE_SPL_VALUE for the rows the condition selects.
                    strSqlquery = " SELECT ATTRIBUTE_SPL_VALUE FROM WF_OBJECT_ATTRIBUTES " + whereCondition;
                    break;

                #endregion

                case "GET_SCHEDULE_SETTINGS":
                    // Same table as GET_SCHDULE_DTLS with the same condition handling.
                    strSqlquery = " SELECT * FROM SCHEDULE_SETTINGS " + whereCondition;
                    break;

                case "GET_SCH_SETTINGS":
                    // Three result sets for one @SCHEDULE_ID: creator and format, the reports'
                    // page ids and codes, then the recipient addresses.
                    queryBuilder.Append(" SELECT CREATED_BY, REPORT_FORMAT FROM SCHEDULE_SETTINGS WHERE SCHEDULE_ID=@SCHEDULE_ID ");
                    queryBuilder.Append("; SELECT SP.PAGE_ID, SP.PAGE_CODE FROM SCHEDULE_REPORTS SR INNER JOIN SECURITY_PAGES SP ON SR.PAGE_ID=SP.PAGE_ID WHERE SCHEDULE_ID=@SCHEDULE_ID ");
                    queryBuilder.Append("; SELECT MAIL_ID FROM SCHEDULE_USER_EMAIL WHERE SCHEDULE_ID=@SCHEDULE_ID ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_RPT_SAVED_FILTER_IDS":
                    // There is no DISTINCT. A saved filter row repeats once for every matching
                    // schedule report and schedule settings pair created by that user.
                    strSqlquery = " SELECT RSF.RPT_SAVED_FILTER_ID,RSF.PAGE_ID,RSF.USER_GUID FROM RPT_SAVED_FILTERS RSF INNER JOIN  SCHEDULE_REPORTS  SR ON RSF.PAGE_ID =SR.PAGE_ID INNER JOIN  SCHEDULE_SETTINGS SS ON SS.CREATED_BY=RSF.USER_GUID WHERE RSF.USER_GUID=@USER_GUID AND RSF.PAGE_ID=@PAGE_ID";
                    break;

                case "GET_RPT_SCH_DTLS":
                    // Three result sets for one saved filter: its domain ids, its parameter values
                    // with control types, then its chosen columns with attribute names.
                    queryBuilder.Append(" SELECT DOMAIN_ID FROM RPT_SAVED_DOMAINS WHERE RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID ");
                    queryBuilder.Append("; SELECT RFP.FILTER_CONTROL_TYPE, RSFP.PARAM_VALUE, RSFP.FILTER_PARAMETER_ID, RSFP.UI_PARAM_VALUE FROM RPT_SAVED_FILTER_PARAMS RSFP INNER JOIN REPORT_FILTER_PARAMETERS RFP ON RSFP.FILTER_PARAMETER_ID=RFP.FILTER_PARAMETER_ID WHERE RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID ");
                    queryBuilder.Append("; SELECT RA.ATTRIBUTE_ID,RA.ATTRIBUTE_VALUE, RA.ATTRIBUTE_TEXT FROM RPT_SAVED_COLUMN_OPTIONS RSCO INNER JOIN RPT_ATTRIBUTES RA ON RSCO.ATTRIBUTE_ID =RA.ATTRIBUTE_ID WHERE RPT_SAVED_FILTER_ID=@RPT_SAVED_FILTER_ID ");
                    strSqlquery = queryBuilder.ToString();
                    break;


                case "GET_SECURITY_USER_ROLES":
                    // Returns the raw role-membership rows for @ROLE_ID, including USER_GUID '1'.
                    strSqlquery = " SELECT * FROM SECURITY_USER_ROLES WHERE ROLE_ID= @ROLE_ID ";
                    break;

                //Impersonation
                case "GET_IMPERSONATE_USER":
                    // Looks users up by USER_NAME bound as @USER_NAME. A name shared by users in
                    // several domains returns several rows.
                    strSqlquery = " SELECT IMPERSONATION_ENABLE FROM SECURITY_USERS WHERE USER_NAME= @USER_NAME ";
                    break;

                case "GET_SELETED_OU_DETAILS":
                    // Same rows as GET_SELECTED_OUS, apart from the leading space in the text.
                    strSqlquery = "SELECT * FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID=@USER_GUID ";
                    break;

                case "GET_SELECTED_OUS":
                    strSqlquery = " SELECT * FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID=@USER_GUID ";
                    break;
                case "GET_SAVED_FILTERS":
                    // Appends the condition after the table name. An empty condition returns every
                    // saved filter.
                    strSqlquery = " SELECT * FROM RPT_SAVED_FILTERS " + whereCondition;
                    break;

                case "GET_SAVED_DOMAINS":
                    // Appends the condition after the table name. An empty condition returns every
                    // saved domain row.
                    strSqlquery = "SELECT * FROM RPT_SAVED_DOMAINS " + whereCondition;
                    break;

                case "GET_SAVED_FILTER_PARAMS":
                    // Appends the condition after the table name. An empty condition returns every
                    // saved filter parameter.
                    strSqlquery = "SELECT * FROM RPT_SAVED_FILTER_PARAMS " + whereCondition;
                    break;

                case "GET_SAVED_COLUMN_OPTIONS":
                    // Appends the condition after the table name. An empty condition returns every
                    // saved column option.
                    strSqlquery = "SELECT * FROM RPT_SAVED_COLUMN_OPTIONS " + whereCondition;
                    break;

                /*
                 * AD_PROFILE BASED SEARCH
                 */
                case "SEARCH_FILTER_ATTRIBUTES":
                    // Only attributes listed in SEARCH_FILTERS for @REPORT_TYPE are returned,
                    // through the inner join.
                    strSqlquery = " SELECT RA.ATTRIBUTE_ID,RA.ATTRIBUTE_TEXT,RA.ATTRIBUTE_VALUE,RA.ATTRIBUTE_TYPE,RA.ATTRIBUTE_TARGET,RA.ATTRIBUTE_CATEGORY FROM RPT_ATTRIBUTES RA INNER JOIN  SEARCH_FILTERS SF ON RA.ATTRIBUTE_ID = SF.ATTRIBUTE_ID WHERE REPORT_TYPE = @REPORT_TYPE ";
                    break;
                case "GET_PROFILE_PIC":
                    // Appends the condition after the table name. An empty condition returns every
                    // profile row.
                    strSqlquery = " select * from USER_PROFILE " + whereCondition;
                    break;
                //Group/user attributes
                case "GET_REPORT_ALL_ATTRIBUTES":
                    // Every attribute mapped to @PAGE_ID. The two cases below split this set by
                    // ATTRIBUTE_TARGET not equal to '--' and equal to '--', and neither keeps a
                    // null target.
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM RPT_MAPPED_ATTRIBUTES C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND PAGE_ID=@PAGE_ID";
                    break;

                case "GET_REPORT_ALL_ATTRIBUTES_PARTICULAR":
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM RPT_MAPPED_ATTRIBUTES C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND A.ATTRIBUTE_TARGET != '--' AND PAGE_ID=@PAGE_ID";
                    break;

                case "GET_REPORT_ALL_ATTRIBUTES_SPECIAL":
                    strSqlquery = "SELECT A.ATTRIBUTE_ID,A.ATTRIBUTE_TEXT,A.ATTRIBUTE_VALUE FROM RPT_MAPPED_ATTRIBUTES C,RPT_ATTRIBUTES A WHERE A.ATTRIBUTE_ID=C.ATTRIBUTE_ID AND A.ATTRIBUTE_TARGET = '--' AND PAGE_ID=@PAGE_ID";
                    break;

                //Latest role id
                case "GET_LATEST_ROLE_ID":
                    // Gives one row. ROLE_ID is null when SECURITY_ROLES is empty.
                    strSqlquery = " SELECT MAX(ROLE_ID) AS ROLE_ID from SECURITY_ROLES ";
                    break;

                //Users with the admin role
                case "GET_ADMIN_ROLE_USERS":
                    // Matches the fixed values '1' for role and user as they stand and takes no
                    // parameters.
                    strSqlquery = " SELECT * FROM SECURITY_USER_ROLES WHERE ROLE_ID='1' AND USER_GUID !='1' ";
                    break;

                //Saved LDAP queries
                case "GET_LDAP_FILTERS":
                    // Only filters created by @USER_GUID, sorted by FILTER_NAME.
                    strSqlquery = " SELECT FLTR_ID, FILTER_NAME, LDAP_FILTER_DESCRIPTION FROM LDAP_FILTERS WHERE CREATED_BY=@USER_GUID ORDER BY FILTER_NAME ";
                    break;

                case "GET_LDAP_FILTER":
                    // Fetches one saved filter by @FLTR_ID.
                    strSqlquery = " SELECT * FROM LDAP_FILTERS WHERE FLTR_ID=@FLTR_ID ";
                    break;

                case "GET_LDAP_FILTERS_NON_AD":
                    // Unlike GET_LDAP_FILTERS, this has no creator filter and returns every row,
                    // sorted by name.
                    strSqlquery = " SELECT FLTR_ID, FILTER_NAME FROM LDAP_FILTERS_NON_AD ORDER BY FILTER_NAME ";
                    break;

                case "GET_LDAP_FILTER_NON_AD":
                    // Fetches one row by @FLTR_ID from the table without creator filtering.
                    strSqlquery = " SELECT * FROM LDAP_FILTERS_NON_AD WHERE FLTR_ID=@FLTR_ID ";
                    break;

                case "GET_SHARED_FOLDER_PERMISSIONS":
                   
                    // Returns the whole table. The where condition is ignored.
                    strSqlquery = " SELECT * FROM SHARED_FOLDER_PERMISSIONS ";
                    break;
                //Domain controller status per domain
                case "GET_DOMAIN_CTRL_STATUS_BY_DOMAINID":
                    // IS_PRIMARY 'Y' shows as Primary and STATUS 'Y' as Active. Any other value,
                    // null included, shows as Normal or Inactive.
                    strSqlquery = "SELECT DC.DOMAIN_CTRL_NAME,(CASE DC.IS_PRIMARY WHEN 'Y' THEN 'Primary' ELSE 'Normal' END) AS IS_PRIMARY,(CASE DC.STATUS WHEN 'Y' THEN 'Active' ELSE 'Inactive' END) AS DC_STATUS FROM DOMAIN D, DOMAIN_CTRL DC WHERE D.DOMAIN_ID=DC.DOMAIN_ID AND D.DOMAIN_ID=@DOMAIN_ID";
                    break;

                //added to get all the Objectypes in the ADCN_EVENTS table
                case "GET_ALL_ACDN_EVENTS":
                    // DISTINCT returns each OBJECT_TYPE once, however many events share it.
                    strSqlquery = "SELECT distinct OBJECT_TYPE FROM ADCN_EVENTS ";
                    break;
                //added to get all events from the ADCN_EVENTS table details for Daily Report Meial
                case "GET_ALL_ACDN_EVENTS_DAILYREPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // event.
                    strSqlquery = "SELECT * FROM ADCN_EVENTS " + whereCondition;
                    break;
                //Schema attributes in the UI forms
                case "GET_ALL_SCHEMA_ATTRIBUTES":
                    // Needs both @DOMAIN_ID and @OBJECT_TYPE.
                    strSqlquery = " SELECT * FROM OBJECTS_SCHEMA_ATTIBUTES WHERE DOMAIN_ID = @DOMAIN_ID AND OBJECT_TYPE = @OBJECT_TYPE ";
                    break;

                case "GET_SELECTED_SCHEMA_ATTRIBUTES":
                    // The first branch keeps selected, single-valued attributes of the listed
                    // non-binary data types. The second branch always adds 'description' rows from
                    // any domain and object type, since it has no parameter filter. UNION drops
                    // repeated name and display-name pairs.
                    queryBuilder.Append(" SELECT ATTR_NAME,DISPLAY_NAME FROM OBJECTS_SCHEMA_ATTIBUTES WHERE DOMAIN_ID = @DOMAIN_ID AND OBJECT_TYPE = @OBJECT_TYPE AND IS_SELECTED ='True' AND (ATTR_VALUE_TYPE NOT IN ('Multi') and ATTR_DATA_TYPE NOT IN ('OctetString','IA5String','Oid','DNWithBinary','Binary')) ");
                    queryBuilder.Append(" UNION ");
                    queryBuilder.Append(" SELECT ATTR_NAME,DISPLAY_NAME FROM OBJECTS_SCHEMA_ATTIBUTES WHERE ATTR_NAME IN ('description') ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_SCHEMA_ATTRIBUTES_TO_REPORTS":
                    // Unlike the previous case, there is no @DOMAIN_ID filter, so attributes
                    // selected in any domain are merged. DISTINCT leaves one row per name and
                    // display-name pair.
                    queryBuilder.Append(" SELECT DISTINCT ATTR_NAME,DISPLAY_NAME FROM OBJECTS_SCHEMA_ATTIBUTES WHERE OBJECT_TYPE = @OBJECT_TYPE AND IS_SELECTED ='True'  AND (ATTR_VALUE_TYPE NOT IN ('Multi') and ATTR_DATA_TYPE NOT IN ('OctetString','IA5String','Oid','DNWithBinary','Binary')) ");
                    queryBuilder.Append(" UNION ");
                    queryBuilder.Append(" SELECT ATTR_NAME,DISPLAY_NAME FROM OBJECTS_SCHEMA_ATTIBUTES WHERE ATTR_NAME IN ('description') ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                //For bulk edit of schema attributes
                case "SELECTED_SCHEMA_ATTRIBUTES":
                    // Same filters as GET_ALL_SCHEMA_ATTRIBUTES plus IS_SELECTED, and ATTR_ID is
                    // returned as well for editing.
                    strSqlquery = " SELECT ATTR_ID,ATTR_NAME,DISPLAY_NAME FROM OBJECTS_SCHEMA_ATTIBUTES WHERE DOMAIN_ID = @DOMAIN_ID AND OBJECT_TYPE = @OBJECT_TYPE AND IS_SELECTED ='True' ";
                    break;
                //Service based reports
                case "GET_REPORTS_FROM_SERVICE":
                    // Appends the condition after the table name. An empty condition returns every
                    // service report.
                    strSqlquery = " SELECT * FROM REPORTS_FROM_SERVICE " + whereCondition;
                    break;

                case "GET_RPT_SERVICE_SAVED_DOMAINS":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of RPT_SERVICE_SAVED_DOMAINS.
                    strSqlquery = " SELECT * FROM RPT_SERVICE_SAVED_DOMAINS " + whereCondition;
                    break;

                case "GET_RPT_SERVICE_SAVED_FILTER_PARAMS":
                    // Appends the condition after the table name. An empty condition returns every
                    // row of RPT_SERVICE_SAVED_FILTER_PARAMS.
                    strSqlquery = " SELECT * FROM RPT_SERVICE_SAVED_FILTER_PARAMS " + whereCondition;
                    break;

                case "GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID":
                    // Needs both @REPORT_CODE and @REPORT_ID to find the service reports whose
                    // domains are returned.
                    strSqlquery = "SELECT * FROM RPT_SERVICE_SAVED_DOMAINS WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE AND REPORT_ID=@REPORT_ID)";
                    break;

                case "GET_RPT_SERVICE_SAVED_FILTERPARAMS_BY_RPTID":
                    // Same pair of parameters as the previous case, returning saved filter
                    // parameters instead of domains.
                    strSqlquery = "SELECT * FROM RPT_SERVICE_SAVED_FILTER_PARAMS WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE AND REPORT_ID=@REPORT_ID)";
                    break;

                case "GET_REPORTSERVICE_DTLS_BY_REPORTCODE":
                    // Three result sets keyed only on @REPORT_CODE: the service reports, their
                    // saved domains, then their parameter values with control types.
                    queryBuilder.Append(" SELECT * FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE; ");
                    queryBuilder.Append(" SELECT * FROM RPT_SERVICE_SAVED_DOMAINS WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE); ");
                    queryBuilder.Append(" SELECT RFP.FILTER_CONTROL_TYPE, RSFP.PARAM_VALUE,RSFP.FILTER_PARAMETER_ID,RSFP.UI_PARAM_VALUE FROM RPT_SERVICE_SAVED_FILTER_PARAMS RSFP INNER JOIN REPORT_FILTER_PARAMETERS RFP ON RSFP.FILTER_PARAMETER_ID=RFP.FILTER_PARAMETER_ID  ");
                    queryBuilder.Append(" WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE) ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_SERVICE_BASED_DOMAINS_BY_REPORTCODE":
                    // Same statement as the second one in GET_REPORTSERVICE_DTLS_BY_REPORTCODE,
                    // returned on its own.
                    strSqlquery = " SELECT * FROM RPT_SERVICE_SAVED_DOMAINS WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@REPORT_CODE); ";
                    break;
                case "GET_ALL_ATTRIBUTES_BY_PAGEID":
                    // Takes attribute ids customised by any user for @PAGE_ID or mapped to it.
                    // LOWER before DISTINCT folds case variants, so 'Mail' and 'mail' give one
                    // row.
                    queryBuilder.Append(" SELECT DISTINCT LOWER(ATTRIBUTE_VALUE) AS ATTR_NAME FROM RPT_ATTRIBUTES WHERE ATTRIBUTE_ID IN ( ");
                    queryBuilder.Append(" SELECT ATTRIBUTE_ID FROM USER_CUSTMIZED_ATTR WHERE PAGE_ID=@PAGE_ID ");
                    queryBuilder.Append(" UNION ");
                    queryBuilder.Append(" SELECT ATTRIBUTE_ID FROM RPT_MAPPED_ATTRIBUTES WHERE PAGE_ID=@PAGE_ID) ORDER BY ATTR_NAME ASC ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                case "GET_ALL_ATTRIBUTE_NAMEANDVALUE_BY_PAGEID":
                    // DISTINCT applies to the name and text pair, so one lower-cased name with two
                    // different texts yields two rows.
                    queryBuilder.Append(" SELECT DISTINCT LOWER(ATTRIBUTE_VALUE) AS ATTR_NAME, ATTRIBUTE_TEXT FROM RPT_ATTRIBUTES WHERE ATTRIBUTE_ID IN ( ");
                    queryBuilder.Append(" SELECT ATTRIBUTE_ID FROM USER_CUSTMIZED_ATTR WHERE PAGE_ID=@PAGE_ID ");
                    queryBuilder.Append(" UNION ");
                    queryBuilder.Append(" SELECT ATTRIBUTE_ID FROM RPT_MAPPED_ATTRIBUTES WHERE PAGE_ID=@PAGE_ID) ORDER BY ATTR_NAME ASC ");
                    strSqlquery = queryBuilder.ToString();
                    break;

                //USER LOGON FAILURE REPORTS
                case "GET_USER_LOGON_REPORT_DATA":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM USER_LOGON_REPORTS " + whereCondition;
                    break;

                case "GET_USER_LOGON_HISTORY_REPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM USER_LOGON_HISTORY_REPORT " + whereCondition;
                    break;

                //IE DETAILS REPORT
                case "GET_IE_DETAILS_REPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM IE_DETAILS_REPORT " + whereCondition;
                    break;

                //JAVA DETAILS REPORT
                case "GET_JAVA_DETAILS_REPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM JAVA_DETAILS_REPORT " + whereCondition;
                    break;

                //LIST OF APPLICATIONS AND PATCHES REPORT
                case "GET_LISTOF_APPLICATIONS_PATCHES_REPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM LISTOF_APPLICATIONS_PATCHES_REPORT " + whereCondition;
                    break;

                //DETAILS OF APPLICATIONS AND PATCHES REPORT
                case "GET_DETAILSOF_APPLICATIONS_PATCHES_REPORT":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM DETAILSOF_APPLICATIONS_PATCHES_REPORT " + whereCondition;
                    break;

                //SECURITY STATUS  NTFS REPORT
                case "GET_SECURITY_STATUS_NTFS_REPORTS":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM SECURITY_STATUS_NTFS_REPORTS " + whereCondition;
                    break;
                //SECURITY STATUS  ACLS REPORT
                case "GET_SECURITY_STATUS_ACL_REPORTS":
                    // Appends the condition after the table name. An empty condition returns every
                    // row.
                    strSqlquery = " SELECT * FROM SECURITY_STATUS_ACL_REPORTS " + whereCondition;
                    break;

                //ticket #2156875 dashboard power updates 
                //getting dashboard cache results from database
                case "GET_DASHBOARD_CACHE":
                    // Needs @DOMAIN_ID, @SUPER_PARENT_ID and @USER_GUID. DISTINCT folds rows
                    // identical in all the listed columns.
                    strSqlquery = " SELECT DISTINCT DOMAIN_ID,USER_GUID,PAGE_ID,SUPER_PARENT_ID,PAGE_DESC,PAGE_URL,COUNT,DATETIME,SECTION_COUNT FROM DASHBOARD_CACHING WHERE DOMAIN_ID =@DOMAIN_ID AND SUPER_PARENT_ID= @SUPER_PARENT_ID AND USER_GUID = @USER_GUID ";
                    break;
                
                //getting COMPLETE dashboard cache DATA from database
                case "GET_COMPLETE_DASHBOARD_CACHE":
                    // Same table as GET_DASHBOARD_CACHE without the @SUPER_PARENT_ID filter,
                    // returning every column.
                    strSqlquery = " SELECT * FROM DASHBOARD_CACHING WHERE DOMAIN_ID = @DOMAIN_ID AND USER_GUID =@USER_GUID";
                    break;
                
                //getting COMPLETE dashboard cache datetime FROM database
                case "GET_COMPLETE_DASHBOARD_CACHE_TIMEDATE":
                    // Reads the companion timing table with the same domain and user filter.
                    strSqlquery = " SELECT * FROM DASHBOARD_CACHING_TIME WHERE DOMAIN_ID = @DOMAIN_ID AND USER_GUID =@USER_GUID";
                    break;
               
                //getting saved filters ou based column
                case "GET_SAVED_OU_PERMISSIONS":
                    // Same text as GET_OU_PERMISSION_BASED_ON_OU: every parameter row of one saved
                    // filter.
                    strSqlquery = " SELECT * FROM RPT_SAVED_FILTER_PARAMS WHERE RPT_SAVED_FILTER_ID = @RPT_SAVED_FILTER_ID ";
                    break;

                //getting user ou permissions
                case "GET_SECURITY_USER_OU_PERMISSIONS":
                    // Same text as GET_SELECTED_OUS apart from spacing.
                    strSqlquery = " SELECT * FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID = @USER_GUID ";
                    break;

                //getting ou permission based on ou exists or not
                case "GET_OU_PERMISSION_BASED_ON_OU":
                    strSqlquery = " SELECT * FROM RPT_SAVED_FILTER_PARAMS WHERE RPT_SAVED_FILTER_ID = @RPT_SAVED_FILTER_ID ";
                    break;
                
                //getting security role pages
                case "GET_SECURITY_ROLE_PAGES":
                    // Checks page '5' across all roles of @USER_GUID. Each granting role gives its
                    // own row.
                    strSqlquery = " SELECT * FROM SECURITY_ROLE_PAGES WHERE ROLE_ID IN (SELECT ROLE_ID FROM SECURITY_USER_ROLES WHERE USER_GUID = @USER_GUID ) AND PAGE_ID ='5'";
                    break;

                // getting reports filters
                case "GET_SECURITY_RPT_FILTERS":
                    // Returns only the ids of the saved filters owned by @USER_GUID.
                    strSqlquery = " SELECT RPT_SAVED_FILTER_ID FROM RPT_SAVED_FILTERS WHERE USER_GUID=  @USER_GUID ";
                    break;

                //Developer roles
                case "DASH_BOARD_ADV_SEARCH_PERMISSIONS":
                    // Needs both @ROLE_ID and @PAGE_ID. An empty result means that role has no row
                    // for that page.
                    strSqlquery = "select * from SECURITY_ROLE_PAGES where ROLE_ID = @ROLE_ID and PAGE_ID = @PAGE_ID";
                    break;
            }
            // For a matched name this is the built text. For a name that no case matched it is the
            // empty string set at the start, so callers can test its length before running it.
            return strSqlquery;
        }
    }
}
