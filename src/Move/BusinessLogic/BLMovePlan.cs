/*
 * Serves the API operations for transfer notice bills stored in u_moveplan, whose d_type field
 * splits them into two kinds: 0, listed by Query, and 1, listed by QueryMsellPlan. Each operation
 * reads its request values through this.self, checks the required ones with CheckStringParams,
 * opens a DbBase, and hands the SQL work to DAMovePlan or the DSMovePlan data service. Writes that
 * touch style or detail rows run in an explicit transaction that also recomputes the header
 * totals, through updatesummany or RefreshMoveplan, before Commit. Batch posting has two stages:
 * BatchSureRabbitMQ loads the submitted ids into a temp table, keeps the bills that qualify and
 * queues one message per bill, and BatchSureRabbitMQDo handles one queued bill: it re-checks it,
 * posts it, creates the follow-on transfer bill and logs each outcome.
 */
using Cloud.Domain.BusinessLogic.business;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.BusinessLogic.form;
using Cloud.Public.BusinessLogic.RabbitMQ;
using Cloud.Public.BusinessLogic.refbill;
using Cloud.Public.BusinessLogic.tools;
using Cloud.Public.DataAccess.system;
using Cloud.Public.Domain.business;
using Cloud.Public.Entity;
using BRARINO.Move.DataAccess;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace BRARINO.Move.BusinessLogic
{
    /// <summary>
    /// 调拨通知单
    /// </summary>
    [ApiAttr("调拨管理-跨区调拨通知-业务")]
    public class BLMovePlan : BaseBusiness
    {
        #region 基本资料
        #region 款式明细
        /// <summary>
        /// Returns the style rows of one notice bill as JSON. The bill id comes from the "id"
        /// request value and goes through the required check (code 301) before querystyle runs.
        /// </summary>
        [ApiAttr("business.moveplan.style.get", "查询调拨通知单款式明细")]
        public CloudDataEntity QueryStyle()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("id", id, true, 301);
                DAMovePlan da = new DAMovePlan();
                DataTable da_style = da.querystyle(dbBase, id);
                entity.Data = JsonHelper.ModelToJson(da_style);
            }
            return entity;
        }
        #endregion

        #region 明细数量
        /// <summary>
        /// The "id" value read here is passed to querysub as a style code. In SaveSub a detail
        /// row's style_code holds the style row's id, so callers send a style row id here, not a
        /// bill id.
        /// </summary>
        [ApiAttr("business.moveplan.sub.get", "查询调拨通知单明细数量")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan da = new DAMovePlan();
                string style_code = this.self.Get("id").Value;
                this.self.CheckStringParams("款式id", style_code, true, 301);
                entity.Data = JsonHelper.ModelToJson(da.querysub(dbBase, style_code));
            }
            return entity;
        }
        #endregion
        #endregion
        #region 分页查询方法
        /// <summary>
        /// 分页查询方法
        /// </summary>
        /// <returns></returns>
        private DbPageTable QueryData()
        {
            // Paged lookup. Only PageIndex is set before the call; the DA query fills the page
            // from the full request Params and the two numeric arguments, which pass through
            // unchanged, and the returned page object replaces the local one.
            DbPageTable dt_plan = new DbPageTable();

            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan daPlan = new DAMovePlan();
                dt_plan.PageIndex = this.self.Get("pageindex").ToInt32();
                dt_plan = daPlan.query(dbBase, dt_plan, this.self.Params, 1016, 1017);
            }

            return dt_plan;
        }

        /// <summary>
        /// 分页查询方法
        /// </summary>
        /// <returns></returns>
        private DbPageTable QueryData2()
        {
            // The same as QueryData except that it calls query2. Query uses it for menu 3001017
            // and returns its page as it stands, without the join done in Query's other branch.
            DbPageTable dt_plan = new DbPageTable();

            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan daPlan = new DAMovePlan();
                dt_plan.PageIndex = this.self.Get("pageindex").ToInt32();
                dt_plan = daPlan.query2(dbBase, dt_plan, this.self.Params, 1016, 1017);
            }

            return dt_plan;
        }
        #endregion
        #region 数据查询方法 
        /// <summary>
        /// 仓店调拨通知单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.moveplan.page.get", "分页查询仓店调拨通知单")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            //分页查询
            this.self.Params["filter_d_type"].Value = "0";
            this.self.Items.Add(new CloudParameter("filter_d_type", "0", CloudDataType.Int32, ""));
            // Menu 3001017 takes the query2 path and serializes that page directly. Every other
            // menu takes the branch below, which joins extra columns onto the page.
            if (this.self.MenuId == 3001017)
            {
                DbPageTable dt_plan = QueryData2();
                entity.Data = dt_plan.ToJson();
                entity.RecordCount = dt_plan.RecordCount;
            }
            else
            {
                DbPageTable dt_plan = new DbPageTable();
                using (DbBase dbBase = this.self.GetDbBase())
                {
                    DAMovePlan daPlan = new DAMovePlan();
                    dt_plan.PageIndex = this.self.Get("pageindex").ToInt32();
                    // The DA result replaces dt_plan. RecordCount, the total across all pages, is
                    // copied to the entity before the detail query runs.
                    dt_plan = daPlan.query(dbBase, dt_plan, this.self.Params, 1016, 1017);
                    entity.RecordCount = dt_plan.RecordCount;
                    // MainTempTable names the table of the current page's keys that the paged
                    // query leaves behind. The SQL below joins it on t1.id and sorts by t1.crdate
                    // descending, then t1.code.
                    string tmp = dt_plan.MainTempTable;
                    // Joins each page key back to the full u_moveplan row and adds the sending and
                    // receiving depot codes and names, the WMS state name and the logistics
                    // contact fields. dfcynums is znums minus mvfc_nums with nulls counted as 0:
                    // znums 50 and mvfc_nums 30 give 20, and a bill with no u_form_refsub row
                    // gives 50. The INNER JOINs on b_depot leave out any bill whose depot row is
                    // missing, although RecordCount still counts it. The final statement drops the
                    // key table in the same batch, after the select.
                    string sql = string.Format(@"SELECT a.*,
    ufr.mvfc_nums AS dfnums ,( isnull(a.znums,0) - isnull(ufr.mvfc_nums,0) ) AS dfcynums,
    b.depotid AS setdepotid,b.s_name AS setdepot_name,
    c.depotid AS depotid,c.s_name AS depot_name,
    f.wms_name,d.get_address,d.get_name,d.get_phone,d.exp_name,d.exp_number
FROM {0} as t1
left join dbo.u_moveplan a on a.id = t1.id
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
left join u_logistics d  on a.id=d.code
order by t1.crdate desc,t1.code;
drop table {1};", tmp, tmp);
                    // The SQL has no parameters, so null is passed, and the result table is
                    // serialized into Data.
                    entity.Data = dbBase.Query(sql, null).AsJson();
                }
            }
            return entity;
        }

        /// <summary>
        /// 跨区调拨通知单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msellplan.page.get", "分页查询跨区调拨通知单")]
        public CloudDataEntity QueryMsellPlan()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // Follows the same pattern as Query but forces d_type 1 and always uses query, never
            // query2.
            this.self.Params["filter_d_type"].Value = "1";
            this.self.Items.Add(new CloudParameter("filter_d_type", "1", CloudDataType.Int32, ""));
            DbPageTable dt_plan = new DbPageTable();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan daPlan = new DAMovePlan();
                dt_plan.PageIndex = this.self.Get("pageindex").ToInt32();
                dt_plan = daPlan.query(dbBase, dt_plan, this.self.Params, 1016, 1017);
                entity.RecordCount = dt_plan.RecordCount;
                string tmp = dt_plan.MainTempTable;
                // Differs from Query's SQL only in taking kqfc_nums instead of mvfc_nums for
                // dfnums and dfcynums; for example, znums 40 and kqfc_nums 40 give a dfcynums of
                // 0.
                string sql = string.Format(@"SELECT a.*,
    ufr.kqfc_nums AS dfnums ,( isnull(a.znums,0) - isnull(ufr.kqfc_nums,0) ) AS dfcynums,
    b.depotid AS setdepotid,b.s_name AS setdepot_name,
    c.depotid AS depotid,c.s_name AS depot_name,
    f.wms_name,d.get_address,d.get_name,d.get_phone,d.exp_name,d.exp_number
FROM {0} as t1
left join dbo.u_moveplan a on a.id = t1.id
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
left join u_logistics d  on a.id=d.code
order by t1.crdate desc,t1.code;
--drop table {1};", tmp, tmp);
                entity.Data = dbBase.Query(sql, null).AsJson();
            }
            return entity;
        }
        #endregion
        #region 调拨通知单
        //add 新增
        [ApiAttr("business.moveplan.item.add", "新增调拨通知单")]
        public CloudDataEntity Add()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Creates a bill header. The client supplies the row id and the business fields;
                // the bill number, the check flags and the creator fields are set on the server.
                // The generated number is returned in Data.
                DAMovePlan da = new DAMovePlan();
                DbObject dbObject = this.self.GetDbObject;
                DASystemFormBill daBill = new DASystemFormBill();
                int type = dbObject.GetInt32("d_type");
                string formcode = "";
                // d_type picks the numbering series for GetID: 0 uses EnumFormType.u_moveplan and
                // 1 uses u_msellplan. Any other value leaves formcode empty, and the required 单据编号
                // check below is there to stop that before the insert.
                switch (type)
                {
                    case 0:
                        formcode = daBill.GetID(dbBase, EnumFormType.u_moveplan, base.self.UserId, dbObject.GetString("id"));
                        break;
                    case 1:
                        formcode = daBill.GetID(dbBase, EnumFormType.u_msellplan, base.self.UserId, dbObject.GetString("id"));
                        break;
                    default:
                        break;
                }
                // chk_sure and chk_end always start at 0. date and cr_date both take
                // this.self.GetDate, and cr_user and cr_name come from the session, not the
                // request.
                var data = new
                {
                    id = dbObject.GetString("id"),
                    states = dbObject.GetValue("states"),
                    code = formcode,
                    bill = dbObject.GetValue("bill"),
                    cz_id = dbObject.GetValue("cz_id"),
                    cz_code = dbObject.GetValue("cz_code"),
                    selltype = dbObject.GetValue("selltype"),
                    salestype = dbObject.GetValue("salestype"),
                    getselltype = dbObject.GetValue("getselltype"),
                    d_type = type,
                    setmerchant_id = dbObject.GetString("setmerchant_id"),
                    setdepot_id = dbObject.GetString("setdepot_id"),
                    depot_id = dbObject.GetString("depot_id"),
                    merchant_id = dbObject.GetString("merchant_id"),
                    set_date = dbObject.GetValue("set_date"),
                    get_date = dbObject.GetValue("get_date"),
                    date = this.self.GetDate,
                    comment = dbObject.GetValue("comment"),
                    backrate = dbObject.GetValue("backrate"),
                    backdate = dbObject.GetValue("backdate"),
                    chk_sure = 0,
                    chk_end = 0,
                    cr_date = this.self.GetDate,
                    cr_user = this.self.UserId,
                    cr_name = this.self.UserName
                };

                this.self.CheckStringParams("id", data.id, true, 301);
                this.self.CheckStringParams("单据编号", formcode, true, 301);
                this.self.CheckStringParams("店铺", data.depot_id, true, 301);
                this.self.CheckStringParams("发货仓库", data.setdepot_id, true, 301);
                // The insert is a single DA call, so no explicit transaction is opened here.
                da.add(dbBase, data);
                entity.Data = data.code;
            }
            return entity;
        }

        //edit 编辑
        [ApiAttr("business.moveplan.item.edit", "编辑调拨通知单")]
        public void Edit()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Updates the editable header fields of an existing bill. states, code, d_type,
                // the check flags and the creator id are not in the update object, so this
                // endpoint cannot change them.
                DAMovePlan da = new DAMovePlan();
                DbObject dbObject = this.self.GetDbObject;
                string id = dbObject.GetString("id");
                this.self.CheckStringParams("单据编号", id, true, 301);
                BLFormCheckPublic chk = new BLFormCheckPublic(this.self.Params);
                // CheckBillStates runs before the update object is built and before any write, so
                // a bill that fails the state check is never touched.
                chk.CheckBillStates(dbBase, id);
                var data = new
                {
                    bill = dbObject.GetValue("bill"),
                    selltype = dbObject.GetValue("selltype"),
                    salestype = dbObject.GetValue("salestype"),
                    getselltype = dbObject.GetValue("getselltype"),
                    setmerchant_id = dbObject.GetString("setmerchant_id"),
                    setdepot_id = dbObject.GetString("setdepot_id"),
                    depot_id = dbObject.GetString("depot_id"),
                    merchant_id = dbObject.GetString("merchant_id"),
                    set_date = dbObject.GetValue("set_date"),
                    get_date = dbObject.GetValue("get_date"),
                    comment = dbObject.GetValue("comment"),
                    backrate = dbObject.GetValue("backrate"),
                    backdate = dbObject.GetValue("backdate"),
                    date = this.self.GetDate,
                    cr_name = this.self.UserName
                };
                this.self.CheckStringParams("id", id, true, 301);
                this.self.CheckStringParams("店铺", data.depot_id, true, 301);
                this.self.CheckStringParams("发货仓库", data.setdepot_id, true, 301);
                da.edit(dbBase, data, id);
            }
        }

        //del 删除
        [ApiAttr("business.moveplan.item.del", "删除调拨通知单")]
        public void Del()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Deletion is done by DSMovePlan.Del, after the bill passes the same
                // CheckBillStates guard used by Edit.
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("单据编号", id, true, 301);
                BLFormCheckPublic chk = new BLFormCheckPublic(this.self.Params);
                chk.CheckBillStates(dbBase, id);
                Cloud.DataService.BusinessLogic.DSMovePlan plan = new Cloud.DataService.BusinessLogic.DSMovePlan(this.self.Params);
                // Del runs inside an explicit transaction, so everything it does commits together
                // at Commit.
                dbBase.BeginTransaction();
                plan.Del(dbBase, id);
                dbBase.Commit();
            }
        }
        #endregion
        #region 明细
        //save 保存
        [ApiAttr("business.moveplan.sub.save", "保存调拨通知单明细表")]
        public void SaveSub()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // data_style carries one style row as a JSON object, and data_sub carries that
                // style's detail rows as a JSON array. Each element needs clothing_id and nums.
                DbObject dataStyle = JsonHelper.JsonToDbObject(this.self.Get("data_style").Value);
                DbArray dataSub = JsonHelper.JsonToDbArray(this.self.Get("data_sub").Value);
                string id = dataStyle.GetString("id");
                this.self.CheckStringParams("款式明细", id, true, 301);
                string code = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", code, true, 301);
                BLFormCheckPublic chk = new BLFormCheckPublic(this.self.Params);
                // The whole save is guarded by the bill's state check on code, done before the
                // transaction starts.
                chk.CheckBillStates(dbBase, code);
                DAMovePlan da = new DAMovePlan();
                dbBase.BeginTransaction();
                StringBuilder sbSql = new StringBuilder();
                // A save is a full replace. The batch first deletes the style row and every detail
                // row with this bill code and style_code, then inserts them again. For example,
                // three entries in data_sub give two deletes, one style insert and three detail
                // inserts, all in one Execute call.
                sbSql.AppendLine(@"delete from u_moveplanstyle where id=@id;
delete from u_moveplansub where code = @code and style_code=@id;");
                //保存款式明细            
                sbSql.AppendLine(@"insert into u_moveplanstyle(id,code,boxid,style_id,x_price,discount,s_price,nums,j_price,j_cost,comment,
    get_x_price,get_s_price,get_discount)
values(@id,@code,@boxid,@style_id,@x_price,@discount,@s_price,@nums,@j_price,@j_cost,@comment,
    @get_x_price,@get_s_price,@get_discount);");
                //保存明细
                foreach (DbObject item in dataSub)
                {
                    // clothing_id and nums are written into the SQL text rather than passed as
                    // parameters. Single quotes in clothing_id are doubled for that reason, and a
                    // null becomes an empty string.
                    string clothing_id = (item.GetString("clothing_id") ?? "").Replace("'", "''");
                    // Each detail row takes its id from base.self.NewId in that iteration. All its
                    // price, discount and comment columns take the style row's values through the
                    // shared parameters, so every detail row of a style carries the same prices.
                    sbSql.AppendLine(string.Format(@"insert into u_moveplansub(id,code,style_code,clothing_id,
nums,j_cost,j_price,x_price,discount,s_price,comment,get_x_price,get_s_price,get_discount)values(
'{0}',@code,@style_code,'{1}',{2},@j_cost,@j_price,@x_price,@discount,@s_price,@comment,
@get_x_price,@get_s_price,@get_discount);", base.self.NewId, clothing_id, item.GetInt32("nums")));
                }
                dbBase.Execute(sbSql.ToString(), new
                {
                    id = id,
                    code = code,
                    style_code = id,
                    boxid = dataStyle.GetString("boxid"),
                    style_id = dataStyle.GetString("style_id"),
                    x_price = dataStyle.GetValue("x_price"),
                    discount = dataStyle.GetValue("discount"),
                    s_price = dataStyle.GetValue("s_price"),
                    nums = dataStyle.GetValue("nums"),
                    j_price = dataStyle.GetValue("j_price"),
                    j_cost = dataStyle.GetValue("j_cost"),
                    get_x_price = dataStyle.GetValue("get_x_price"),
                    get_s_price = dataStyle.GetValue("get_s_price"),
                    get_discount = dataStyle.GetValue("get_discount"),
                    comment = dataStyle.GetString("comment")
                });
                // The header totals are recomputed from the new rows before Commit, in the same
                // transaction, so the header matches the details once committed.
                da.updatesummany(dbBase, code);
                dbBase.Commit();
            }
        }


        //del 删除
        [ApiAttr("business.moveplan.sub.del", "删除调拨通知单明细表")]
        public void DelSub()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Deletes one detail entry by its id and then recomputes the bill totals, after
                // the bill state check on code.
                DAMovePlan da = new DAMovePlan();
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("明细编号", id, true, 301);
                string code = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", code, true, 301);
                BLFormCheckPublic chk = new BLFormCheckPublic(this.self.Params);
                chk.CheckBillStates(dbBase, code);
                //检查是否已经申请临时信誉额度
                DbObject jx_styleobj = da.getQuotaSp(dbBase, id);
                if (!jx_styleobj.IsEmpty())
                {
                    // The quota request blocks deletion while it is unaudited (chk_sure 0), or
                    // while it is audited and its end_date is today or later. For example, an
                    // audited quota whose end_date was yesterday lets the deletion proceed, and
                    // one ending today does not.
                    if (jx_styleobj.GetInt32("chk_sure") == 0)//未审核
                    {
                        this.self.ShowRaiseMessage("已申请临时信誉额度，不允许删除单据！");
                    }
                    else
                    {
                        if (jx_styleobj.GetDateTime("end_date").Date >= DateTime.Now.Date)
                        {
                            this.self.ShowRaiseMessage("已申请临时信誉未过期，不允许删除单据！");
                        }
                    }
                }

                // The delete and the total refresh share one transaction, so the header totals are
                // never committed without the matching detail change.
                dbBase.BeginTransaction();
                da.delsub(dbBase, id);
                da.updatesummany(dbBase, code);
                dbBase.Commit();
            }
        }


        //edit 编辑
        [ApiAttr("business.moveplan.sub.edit", "编辑调拨通知单明细")]
        public void EditSub()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Changes only the price, discount and comment columns of one detail row;
                // quantities are not changed here. The header totals are then recomputed in the
                // same transaction.
                DAMovePlan da = new DAMovePlan();
                DbObject dbObject = this.self.GetDbObject;
                string id = dbObject.GetString("id");
                this.self.CheckStringParams("明细编号", id, true, 301);
                string code = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", code, true, 301);
                BLFormCheckPublic chk = new BLFormCheckPublic(this.self.Params);
                chk.CheckBillStates(dbBase, code);
                var data = new
                {
                    x_price = dbObject.GetValue("x_price"),
                    discount = dbObject.GetValue("discount"),
                    s_price = dbObject.GetValue("s_price"),
                    j_price = dbObject.GetValue("j_price"),
                    j_cost = dbObject.GetValue("j_cost"),
                    comment = dbObject.GetValue("comment")
                };
                this.self.CheckStringParams("单据编号", code, true, 301);
                dbBase.BeginTransaction();
                da.editsub(dbBase, data, id);
                da.updatesummany(dbBase, code);
                dbBase.Commit();
            }
        }

        #endregion
        #region 状态
        //状态编辑
        [ApiAttr("business.moveplan.states.edit", "编辑调拨通知单状态")]
        public void EditStates()
        {
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Moves a bill through its workflow. date and comment are read for every call but
                // are used only by ChkSure and Sure.
                DbObject dbObject = this.self.GetDbObject;
                string id = dbObject.GetString("id");
                DateTime date = dbObject.GetDateTime("date");
                string comment = dbObject.GetString("comment");
                int states = dbObject.GetInt32("states");
                this.self.CheckIntParams("状态", states, true, 301);
                this.self.CheckStringParams("单据编号", id, true, 301);
                dbBase.BeginTransaction();
                Cloud.DataService.BusinessLogic.DSMovePlan plan = new Cloud.DataService.BusinessLogic.DSMovePlan(this.self.Params);
                // states 1 to 4 map to DSMovePlan ChkSure, Sure, UnChksure and Unsure. A state of
                // 0, or any other value, does nothing, though an empty transaction is still opened
                // and committed.
                switch (states)
                {
                    case 0:
                        break;
                    case 1:
                        //1-申请
                        plan.ChkSure(dbBase, id, date, comment);
                        break;
                    case 2:
                        //2-登账
                        plan.Sure(dbBase, id, date, comment);
                        break;
                    case 3:
                        //3-退回
                        plan.UnChksure(dbBase, id);
                        break;
                    case 4:
                        //4-撤消登账
                        plan.Unsure(dbBase, id);
                        break;
                    default:
                        break;
                }
                dbBase.Commit();
                // The data sync call runs only after Commit, only for states 2, and only when
                // system parameter P1022055 is true. Because the posting is already committed, an
                // error in the sync call cannot undo it.
                if (states == 2)
                {
                    if (this.self.SystemParams.GetBoolean("P1022055"))
                    {
                        PostHelper post = new PostHelper();
                        // The follow-up call gets the bill id as its only item and goes to
                        // business.moveplan.datasync.allocate through PostHelper.Invoke with the
                        // current context.
                        post.AddItem("id", id);
                        post.Invoke(this.self, "business.moveplan.datasync.allocate");
                    }
                }
            }
        }
        #endregion
        #region 读入收货地款式明细
        [ApiAttr("business.moveplan.getdpt.style.get", "获取收货地款式明细")]
        public CloudDataEntity QueryGetStyle()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // Returns the receiving-side style rows of one bill. The id is checked before a
            // connection is opened and is passed to getGetstyle as the named value _id.
            string id = this.self.Get("id").Value;
            this.self.CheckStringParams("单据编号", id, true, 301);
            using (DbBase dbBase = this.GetDbBase())
            {
                DAMovePlan da = new DAMovePlan();
                entity.Data = JsonHelper.ModelToJson(da.getGetstyle(dbBase, new { _id = id }));
            }
            return entity;
        }
        #endregion

        #region 更新收货方价格
        [ApiAttr("business.moveplan.getdpt.price.update", "更新收货方价格")]
        public void UpdateGetStylePrice()
        {
            // Updates the receiving-side price and discount of several style rows and then
            // recomputes the bill totals. The request body is an array whose elements carry id,
            // get_s_price and get_discount.
            string id = this.self.Get("id").Value;
            this.self.CheckStringParams("单据编号", id, true, 301);
            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan da = new DAMovePlan();
                dbBase.BeginTransaction();
                DbArray dt = this.self.GetDbArray;
                // Each element updates one row, matched by its own id together with the bill id.
                // Every update and the RefreshMoveplan call sit in one transaction and are
                // committed together after the refresh.
                foreach (DbObject dataRow in dt)
                {
                    da.updateGetPrice(dbBase,new {
                        get_s_price = dataRow.GetDecimal("get_s_price"),
                        get_discount = dataRow.GetDecimal("get_discount")
                    }, dataRow.GetString("id"), id);
                }
                
                BLRefreshSummary muSummary = new BLRefreshSummary();
                muSummary.RefreshMoveplan(dbBase, id);
                dbBase.Commit();

            }
        }
        #endregion
        #region 批量操作
        /// <summary>
        /// 批量删除调拨通知单
        /// </summary>
        [ApiAttr("business.moveplan.batch.item.del", "批量删除调拨通知单")]
        public void BatchDel()
        {
            using (DbBase dbbase = this.self.GetDbBase())
            {
                // The "id" request value is a JSON array of objects with an id field.
                // GetArrayJoinStr joins the values with "','", so [{id:"A"},{id:"B"}] becomes
                // A','B, and an empty array gives an empty string, which the required check below
                // is there to stop.
                DbArray ary = JsonHelper.JsonToDbArray(this.self.Get("id").Value);
                string id = sfStringHelper.GetArrayJoinStr(ary, "id", "','");
                this.self.CheckStringParams("单据编号", id, true, 301);
                DAMovePlan da = new DAMovePlan();
                dbbase.BeginTransaction();
                // All the listed bills are deleted by one batchdel call inside a transaction, so
                // they commit together.
                da.batchdel(dbbase, id, 1016);
                dbbase.Commit();
            }
        }

        //批量审核登账前检查
        [ApiAttr("business.moveplan.batch.chksure.chk", "批量审核登帐单据检查")]
        public CloudDataEntity CheckBatchChkSure()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Although the variable is named codes, the value is used as a single bill id by
                // getItem and by the form checks below.
                string codes = this.self.Get("id").Value;
                this.self.CheckStringParams("单据编号", codes, true, 301);
                DAMovePlan da = new DAMovePlan();
                DbArray dtList = da.getDataSub(dbBase, codes);
                DbObject retbill = da.getItem(dbBase, codes);
                // Both d_type branches check the lock date against the sending depot and the
                // "date" request value, then run the matching form check: GetMovePlan for 0 and
                // GetMsellPlan for 1. A non-zero tag raises its message. Any other d_type skips
                // the checks and leaves Tag unset.
                if (retbill.GetInt32("d_type") == 0)
                {
                    BLFormCheckCommon blFormCheckCommon = new BLFormCheckCommon(this.self.Params);
                    blFormCheckCommon.CheckLockzmDate(dbBase, retbill.GetString("setdepot_id"), this.self.Get("date").AsDateTime);
                    FormCheckCommon model = blFormCheckCommon.GetMovePlan(dbBase, codes);
                    entity.Tag = model.tag;
                    if (model.tag != 0)
                    {
                        this.self.ShowRaiseMessage(model.tagMsg);
                    }
                }
                if (retbill.GetInt32("d_type") == 1)
                {
                    BLFormCheckCommon blFormCheckCommon = new BLFormCheckCommon(this.self.Params);
                    blFormCheckCommon.CheckLockzmDate(dbBase, retbill.GetString("setdepot_id"), this.self.Get("date").AsDateTime);
                    FormCheckCommon model = blFormCheckCommon.GetMsellPlan(dbBase, codes);
                    entity.Tag = model.tag;
                    if (model.tag != 0)
                    {
                        this.self.ShowRaiseMessage(model.tagMsg);
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// 读入发货地订货折扣
        /// </summary>
        [ApiAttr("business.moveplan.setdepot.dhdis.get", "读入发货地订货折扣")]
        public CloudDataEntity RefreshSetdepotDHdis()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                DAMovePlan da = new DAMovePlan();
                // Reloads the sending depot's order discounts into the bill and recomputes its
                // totals.
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("单据编号", id, true, 301);
                DbObject model = da.getItem(dbBase, id);
                // A bill that cannot be loaded, or whose states is above 0, is refused with an
                // exception. Only states 0 or lower, the draft case, get through.
                if (model == null || model.GetInt32("states") > 0)
                {
                    throw new Exception("非草稿状态的单不允许操作！");
                }
                BLRefreshSummary muSummary = new BLRefreshSummary();
                dbBase.BeginTransaction();
                // The discount reload and the total refresh commit together, so the totals always
                // reflect the new discounts.
                da.RefreshSetdepotDHdis(dbBase, id, model.GetString("setdepot_id"));
                muSummary.RefreshMoveplan(dbBase, id);
                dbBase.Commit();
            }
            return entity;
        }
        /// <summary>
        /// 读入收货地订货折扣
        /// </summary>
        [ApiAttr("business.moveplan.depot.dhdis.get", "读入收货地订货折扣")]
        public CloudDataEntity RefreshDepotDHdis()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = this.self.GetDbBase())
            {
                // Works like RefreshSetdepotDHdis but reloads the receiving depot's order
                // discounts, passing depot_id instead of setdepot_id.
                DAMovePlan da = new DAMovePlan();
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("单据编号", id, true, 301);
                DbObject model = da.getItem(dbBase, id);
                // The same draft-only guard as the sending-side refresh: a missing bill or states
                // above 0 stops the request before the transaction opens.
                if (model == null || model.GetInt32("states") > 0)
                {
                    throw new Exception("非草稿状态的单不允许操作！");
                }
                BLRefreshSummary muSummary = new BLRefreshSummary();
                dbBase.BeginTransaction();
                da.RefreshdepotDHdis(dbBase, id, model.GetString("depot_id"));
                muSummary.RefreshMoveplan(dbBase, id);
                dbBase.Commit();
            }
            return entity;
        }
        //批量登账
        [ApiAttr("business.moveplan.batch.sure.rabbitmq", "投递调拨通知单登账消息")]
        public CloudDataEntity BatchSureRabbitMQ()
        {
            // Queues bills for background posting. Both system parameters P1001100 and P1001109
            // must be true, otherwise the configuration message is raised.
            CloudDataEntity entity = new CloudDataEntity();
            DAMovePlan da = new DAMovePlan();
            DbArray dbArray = JsonHelper.JsonToDbArray(this.self.Get("ids").Value);
            if (!this.SystemParams.GetBoolean("P1001100")
                || !this.SystemParams.GetBoolean("P1001109")
                )
            {
                this.self.ShowRaiseMessage("参数未配置，暂不支持此功能，请联系系统管理员！");
            }
            string tmpTable = string.Empty;
            using (DbFactory dbTemp = this.self.GetDbTemp())
            {

                //创建临时数据表
                tmpTable = GetTMPtable(dbTemp, JsonHelper.JsonToModel<DataTable>(this.self.Get("ids").Value));
            }

            using (DbBase dbBase = this.self.GetDbBase())
            {
                // InsertAndQueryOKItems takes the temp table and returns the bills chosen for
                // queuing, each with at least bill_id and comment. Its count is the number
                // reported to the user.
                DbArray arMeg = da.InsertAndQueryOKItems(dbBase, tmpTable, "u_moveplan", "2.批量调拨通知单登账", base.self.UserId, base.self.UserName);
                foreach (DbObject dr in arMeg)
                {
                    // Before each message is sent, Params is updated with the current time as date
                    // in yyyy-MM-dd HH:mm:ss format, the row's comment, and filter_ref_sub 1.
                    // Params is then serialized and deserialized into a CloudParamEntity, so each
                    // message carries the values as they were at that moment.
                    this.self.Params.Set("date", this.self.GetDate.ToString("yyyy-MM-dd HH:mm:ss"), CloudDataType.String);
                    this.self.Params.Set("comment", dr.GetString("comment"), CloudDataType.String);
                    //是否处理下级单据标识只在这里使用
                    this.self.Params.Set("filter_ref_sub", "1", CloudDataType.String);
                    //投递mq
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(this.self.Params)), EnumProducterType.moveplan, dr.GetString("bill_id"), null, "id");
                }
                // For example, three qualifying rows give the message 已排队 3 张单据到系统后台运行.
                entity.MessageInfo = string.Format("已排队 {0} 张单据到系统后台运行，请稍后查询调拨通知单登账情况。", arMeg.Count.ToString());
            }
            return entity;
        }

        [ApiAttr("business.rabbitMQ.moveplansure.do", "登帐调拨通知单+生成调拨单")]
        public CloudDataEntity BatchSureRabbitMQDo()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // Handles one queued bill, whose id arrives in "ids". Any exception from the checks,
            // the posting or the bill creation is caught and logged with states -1, and the entity
            // is returned without rethrowing.
            string bill_id = this.self.Get("ids").Value;
            try
            {
                using (DbBase dbBase = this.self.GetDbBase())
                {
                    this.self.CheckStringParams("单据编号", bill_id, true, 301);
                   
                    DAMovePlan daPlan = new DAMovePlan();
                    DbArray ary = daPlan.getDataSub(dbBase, bill_id);
                    DbObject retbill = daPlan.getItem(dbBase, bill_id);


                    //检查锁帐日期
                    if (retbill.GetInt32("d_type") == 0)
                    {
                        BLFormCheckCommon blFormCheckCommon = new BLFormCheckCommon(this.self.Params);
                        blFormCheckCommon.CheckLockzmDate(dbBase, retbill.GetString("setdepot_id"), this.self.Get("date").AsDateTime);
                        FormCheckCommon model = blFormCheckCommon.GetMovePlan(dbBase, bill_id);
                        entity.Tag = model.tag;
                        if (model.tag != 0)
                        {
                            this.self.ShowRaiseMessage(model.tagMsg);
                        }
                    }
                    if (retbill.GetInt32("d_type") == 1)
                    {
                        BLFormCheckCommon blFormCheckCommon = new BLFormCheckCommon(this.self.Params);
                        blFormCheckCommon.CheckLockzmDate(dbBase, retbill.GetString("setdepot_id"), this.self.Get("date").AsDateTime);
                        FormCheckCommon model = blFormCheckCommon.GetMsellPlan(dbBase, bill_id);
                        entity.Tag = model.tag;
                        if (model.tag != 0)
                        {
                            this.self.ShowRaiseMessage(model.tagMsg);
                        }
                    }
                    //登账
                    dbBase.BeginTransaction();
                    Cloud.DataService.BusinessLogic.DSMovePlan muDS = new Cloud.DataService.BusinessLogic.DSMovePlan(this.self.Params);
                    muDS.Sure(dbBase, bill_id, this.self.Get("date").ToDateTime(), this.self.Get("comment").Value);
                    dbBase.Commit();
                    var obBillOpeLoggerChk = new
                    {
                        typename = "u_moveplan",
                        bill_id = this.self.NewId,
                        msg = string.Format("排队登账成功[{0}] ", this.self.GetDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        cr_date = this.self.GetDate,
                        date = this.self.GetDate,
                        module = "2.批量调拨通知单登账",
                        cr_user = this.self.UserId,
                        cr_user_code = this.self.UserName,
                        states = 0,
                        updateid = bill_id,
                        code = retbill.GetString("code")
                    };
                    // Logs the successful posting with states 0, under a log id taken from
                    // this.self.NewId, and passes the bill's detail array ary along.
                    ProducterHelper.BatchBillOpeLogger(obBillOpeLoggerChk.typename, obBillOpeLoggerChk.bill_id, obBillOpeLoggerChk.cr_user, obBillOpeLoggerChk.msg, obBillOpeLoggerChk.states, "", "", "", ary);
                    //生成调拨单

                    string frombill_id = this.self.NewId;
                    BLFromRefPubilc fromRefPubilc = new BLFromRefPubilc();
                    // d_type 1 creates the bill through MoveSellRefMovePlan. Every other value,
                    // including 0, uses MoveRefMovePlan. Each runs in its own transaction.
                    if (retbill.GetInt32("d_type") == 1)
                    {
                        dbBase.BeginTransaction();
                        fromRefPubilc.MoveSellRefMovePlan(dbBase, frombill_id.ToString(), bill_id, this.self);
                        dbBase.Commit();
                    }
                    else
                    {
                        dbBase.BeginTransaction();
                        fromRefPubilc.MoveRefMovePlan(dbBase, frombill_id.ToString(), bill_id, this.self);
                        dbBase.Commit();
                    }
                    var obBillOpeLoggerChkSure = new
                    {
                        typename = "u_moveplan",
                        bill_id = this.self.NewId,
                        msg = string.Format("排队生成调拨单成功[{0}] ", this.self.GetDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        cr_date = this.self.GetDate,
                        date = this.self.GetDate,
                        module = "2.批量调拨通知单登账",
                        cr_user = this.self.UserId,
                        cr_user_code = this.self.UserName,
                        states = 1,
                        updateid = bill_id,
                        code = retbill.GetString("code")
                    };
                    // The second log entry, with states 1, marks the transfer bill as created. It
                    // has the same shape as the posting entry.
                    ProducterHelper.BatchBillOpeLogger(obBillOpeLoggerChkSure.typename, obBillOpeLoggerChkSure.bill_id, obBillOpeLoggerChkSure.cr_user, obBillOpeLoggerChkSure.msg, obBillOpeLoggerChkSure.states, "", "", "", ary);
                }
            }
            catch (Exception ex)
            {
                // The failure entry records the time and the exception message with states -1. It
                // passes this anonymous object to the logger in the place where the success
                // entries pass ary.
                var ex_obBillOpeLoggerChkSure = new
                {
                    typename = "u_moveplan",
                    bill_id = this.self.NewId,
                    msg = string.Format("失败[{0}][{1}] ", this.self.GetDate.ToString("yyyy-MM-dd HH:mm:ss"), ex.Message),
                    cr_date = this.self.GetDate,
                    date = this.self.GetDate,
                    module = "2.批量调拨通知单登账",
                    cr_user = this.self.UserId,
                    cr_user_code = this.self.UserName,
                    states = -1,
                    updateid = bill_id

                };
                ProducterHelper.BatchBillOpeLogger(ex_obBillOpeLoggerChkSure.typename, ex_obBillOpeLoggerChkSure.bill_id, ex_obBillOpeLoggerChkSure.cr_user, ex_obBillOpeLoggerChkSure.msg, ex_obBillOpeLoggerChkSure.states, "", "", "", ex_obBillOpeLoggerChkSure);
            }
            return entity;
        }
        /// <summary>
        /// 获取临时表名
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string GetTMPtable(DbFactory db, DataTable dt)
        {
            // Every DataTable column becomes a VARCHAR(333) column whose bracketed name has any ]
            // doubled. Columns id and a]b give "[id] VARCHAR(333),[a]]b] VARCHAR(333)," with the
            // trailing comma left for CreateTMP to handle.
            DAMovePlan da = new DAMovePlan();
            string strTable = string.Empty;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                strTable = strTable + "[" + dt.Columns[i].ColumnName.Replace("]", "]]") + "] VARCHAR(333),";
            }

            //创建临时数据表
            string tmpTable = da.CreateTMP(db, strTable);
            // SqlBulkCopy opens its own connection from the DbTemp connection string rather than
            // using db, so the table CreateTMP made must be reachable from that separate
            // connection. It writes in batches of 100 rows and, with no column mappings, matches
            // columns by position, which lines up because the table was built in the DataTable's
            // column order.
            using (SqlBulkCopy sqlBC = new SqlBulkCopy(ConfigHelper.GetValue("DbTemp")))
            {
                //一次批量的插入的数据量  
                sqlBC.BatchSize = 100;
                //设置要批量写入的表                  
                sqlBC.DestinationTableName = tmpTable;

                //批量写入
                sqlBC.WriteToServer(dt);
            }
            // The returned name is the table that BatchSureRabbitMQ passes to
            // InsertAndQueryOKItems.
            return tmpTable;
        }
        #endregion
    }
}
