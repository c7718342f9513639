/*
 * Serves the API endpoints for cross-region transfer dispatch bills: paged and detail queries,
 * header add, edit and delete, style and size-line saving, dispatch and receipt state changes,
 * receiver price updates and a review step. Each endpoint opens a DbBase inside a using block,
 * reads request values through self, validates them with CheckStringParams or CheckIntParams, and
 * hands the SQL work to a DAMoveSell instance or to domain classes such as DSMsell, DSMovePlan and
 * BLFormSureDomain. Endpoints that change an existing bill first run
 * BLFormCheckPublic.CheckBillStates on it. Most writes run between BeginTransaction and Commit, so
 * a line change and the following updatesummany refresh of the main bill are stored together.
 */
using System;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.BusinessLogic;
using Cloud.Public.DataAccess.business;
using Cloud.Public.Domain;
using Cloud.Public.Domain.business;
using Cloud.Public.DataAccess.form;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.form;
using Cloud.Public.Common;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.DataAccess.system;

using BRARINO.Move.DataAccess;
using Cloud.DataService.BusinessLogic;
using Cloud.Domain.BusinessLogic;
using Cloud.Domain.BusinessLogic.business;
using Cloud.DataService;
using System.Data;

namespace BRARINO.Move.BusinessLogic
{
    /// <summary>
    /// 业务管理 调拨单
    /// </summary>
    [ApiAttr("业务管理-调拨业务-跨区调拨管理")]
    public class BLMoveSell : BaseBusiness
    {
        #region 查询
        #region 查询款式
        /// <summary>
        /// 查询跨区调拨发货单款式明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.style.get", "查询跨区调拨发货单款式明细")]
        public CloudDataEntity QueryStyle()
        {
            // Data carries the DataTable from querystyle serialized to JSON. Nothing else is set
            // on the entity.
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // The check runs after the connection is opened. An empty id throws before any
                // query is issued.
                self.CheckStringParams("id", id, true, EnumErrorCode.EC_Param_NotNull);

                DAMoveSell da = new DAMoveSell();
                DataTable table = da.querystyle(dbBase, id);
                entity.Data = JsonHelper.ModelToJson<DataTable>(table);
            }
            return entity;
        }
        /// <summary>
        /// 查询明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.sub.get", "查询跨区调拨发货单明细数量")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                string id = self.Get("id").Value;
                // Reads the same "id" parameter as QueryStyle but reports it under a style label.
                // The detail rows come from querysub rather than querystyle.
                self.CheckStringParams("款式id", id, true, EnumErrorCode.EC_Param_NotNull);
                entity.Data = JsonHelper.ModelToJson<DataTable>(da.querysub(dbBase, id));
            }
            return entity;
        }
        #endregion

        #region 查询主单据
        /// <summary>
        /// Builds one page of main bills. A fresh DbPageTable carries only PageIndex from the
        /// pageindex parameter into da.query together with all request Params, and the table that
        /// da.query returns replaces it. That returned table is read after the connection block has
        /// ended.
        /// </summary>
        private DbPageTable QueryData()
        {
            DbPageTable dt = new DbPageTable();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                dt.PageIndex = this.self.Get("pageindex").ToInt32();
                dt = da.query(dbBase, dt, this.self.Params);
            }
            return dt;
        }
        #endregion

        #region 查询主单据
        /// <summary>
        /// Same as QueryData but calls da.query2. Within this class it is used only by FHGetData.
        /// </summary>
        private DbPageTable QueryData2()
        {
            DbPageTable dt = new DbPageTable();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                dt.PageIndex = this.self.Get("pageindex").ToInt32();
                dt = da.query2(dbBase, dt, this.self.Params);
            }
            return dt;
        }
        #endregion

        /// <summary>
        /// 查询调拨主单据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.page.get", "分页查询跨区调拨发货单")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            //传入单据状态为默认值，不含收货数据
            this.self.Params["filter_d_type"].Value = "0";
            this.self.Items.Add(new CloudParameter("filter_d_type", "0", CloudDataType.DataTypeString));

            DbPageTable dt = QueryData();
            // RecordCount is copied out beside the JSON rows, so the caller gets the count
            // together with the page.
            entity.Data = dt.ToJson();
            entity.RecordCount = dt.RecordCount;
            return entity;
        }
        #endregion

        #region 新增
        /// <summary>
        /// 跨区调拨发货单新增
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.item.add", "新增跨区调拨发货单")]
        public CloudDataEntity Add()
        {
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                //判断系统参数：跨区发货单必须参照通知单
                DbObject rp = SystemParamsHelper.GetParams();
                // When system parameter P1002013 is true, every call to Add throws here, before a
                // bill number is generated or a row is written.
                bool canSave = rp.GetBoolean("P1002013");
                if (canSave)
                {
                    throw new Cloud.Public.Entity.ResultException("跨区调拨发货单必须参照通知单");
                }

                DAMoveSell da = new DAMoveSell();

                DbObject ddo = this.self.GetDbObject;
                DASystemFormBill dafb = new DASystemFormBill();
                // d_type is read as Int32, so it goes into the insert as a number and not as a raw
                // request value.
                int d_type = ddo.GetInt32("d_type");
                // GetID produces the bill number for form type FormType_Msell from the user id and
                // the client-supplied id. It runs before the checks below, so it is called even
                // when id turns out empty.
                string code = dafb.GetID(dbBase, EnumFormType.FormType_Msell, this.self.UserId, ddo.GetString("id"));

                // Header values come from the request body. rq and time both take self.GetDate,
                // creater and createname take the current user, and the five total fields start at
                // 0.
                var data = new
                {
                    id = ddo.GetString("id"),
                    states = ddo.GetValue("states"),
                    code = code,
                    bill = ddo.GetValue("bill"),
                    cz_id = ddo.GetValue("cz_id"),
                    cz_code = ddo.GetValue("cz_code"),
                    salestype = ddo.GetValue("salestype"),
                    selltype = ddo.GetValue("selltype"),
                    getselltype = ddo.GetValue("getselltype"),
                    d_type = d_type,
                    setmerchant_id = ddo.GetString("setmerchant_id"),
                    setdepot_id = ddo.GetString("setdepot_id"),
                    depot_id = ddo.GetString("depot_id"),
                    merchant_id = ddo.GetString("merchant_id"),
                    set_date = ddo.GetValue("set_date"),
                    get_date = ddo.GetValue("get_date"),
                    rq = this.self.GetDate,
                    comment = ddo.GetValue("comment"),
                    backrate = ddo.GetValue("backrate"),
                    backdate = ddo.GetValue("backdate"),
                    th_nums = 0,
                    sh_nums = 0,
                    msum = 0,
                    mmum = 0,
                    bbsum = 0,
                    time = this.self.GetDate,
                    creater = this.self.UserId,
                    createname = this.self.UserName
                };

                // Only the id, the generated code, depot_id and setdepot_id must be non-empty. No
                // other field is validated before the insert.
                this.self.CheckStringParams("id", data.id, true, EnumErrorCode.EC_Param_NotNull);
                this.self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);
                this.self.CheckStringParams("店铺", data.depot_id, true, EnumErrorCode.EC_Param_NotNull);
                this.self.CheckStringParams("发货仓库", data.setdepot_id, true, EnumErrorCode.EC_Param_NotNull);

                // A single insert with no explicit transaction.
                da.add(dbBase, data);

                // Returns the generated bill number, not the id the client sent.
                entity.Data = data.code;
            }

            return entity;
        }
        #endregion

        #region 编辑
        /// <summary>
        /// 编辑调拨主表头信息
        /// </summary>
        [ApiAttr("business.msell.item.edit", "编辑跨区调拨发货单")]
        public void Edit()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell seld = new DAMoveSell();
                DbObject ddo = self.GetDbObject;
                string id = ddo.GetString("id");
                // id is the bill key from the request body and is the key the update is applied
                // to.
                this.self.CheckStringParams("单据编号", id, true, EnumErrorCode.EC_Param_NotNull);

                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                // The state check comes before any write, so a bill refused here is left
                // unchanged.
                fc.CheckBillStates(dbBase, id);

                // Only these header columns are sent to edit. id, code, states, cz_id, d_type and
                // the creator fields set by Add are not part of this object. operator1 and time
                // record who edited the bill and when.
                var data = new
                {
                    bill = ddo.GetValue("bill"),
                    salestype = ddo.GetValue("salestype"),
                    selltype = ddo.GetValue("selltype"),
                    getselltype = ddo.GetValue("getselltype"),
                    setmerchant_id = ddo.GetString("setmerchant_id"),
                    setdepot_id = ddo.GetString("setdepot_id"),
                    depot_id = ddo.GetString("depot_id"),
                    merchant_id = ddo.GetString("merchant_id"),
                    set_date = ddo.GetValue("set_date"),
                    get_date = ddo.GetValue("get_date"),
                    comment = ddo.GetValue("comment"),
                    backrate = ddo.GetValue("backrate"),
                    backdate = ddo.GetValue("backdate"),
                    time = this.self.GetDate,
                    operator1 = this.self.UserName,
                };

                this.self.CheckStringParams("店铺编号", data.depot_id, true, EnumErrorCode.EC_Param_NotNull);
                this.self.CheckStringParams("发货仓库", data.setdepot_id, true, EnumErrorCode.EC_Param_NotNull);
                // A single update with no explicit transaction.
                seld.edit(dbBase, data, id);
            }
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除跨区调拨发货单
        /// </summary>
        [ApiAttr("business.msell.item.del", "删除跨区调拨发货单")]
        public void Del()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("单据编号", id, true, EnumErrorCode.EC_Param_NotNull);

                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                fc.CheckBillStates(dbBase, id);

                DAMoveSell da = new DAMoveSell();
                // The transaction opens after the state check, so the plan lookup, the deletes and
                // the plan give-back commit together.
                dbBase.BeginTransaction();

                // The plan info is read before del removes the bill, so its cz_id is still
                // available afterwards. A null result skips the plan step below.
                DbObject ddo = da.GetMSellPlanInfo(dbBase, id);

                da.del(dbBase, id, (int)EnumFormType.FormType_Msell);

                BLFormTmBoxPublic bl = new BLFormTmBoxPublic();
                // The box removal uses the same dbBase and id, so it runs inside this transaction.
                bl.Del(dbBase, id);

                if (ddo != null)
                {
                    // System parameter P1007006 decides whether OvSureMsell is called for the
                    // linked cz_id. If it is false, the plan is not touched even when a link
                    // exists.
                    bool isEnablePlan = this.self.SystemParams.GetBoolean("P1007006");
                    if (isEnablePlan)
                    {
                        DSMovePlan dsplan = new DSMovePlan(this.self.Params);
                        dsplan.OvSureMsell(dbBase, ddo.GetString("cz_id"));
                    }
                }
                // Commit is reached only if every call above returned without throwing.
                dbBase.Commit();
            }
        }
        #endregion

        #region 明细

        /// <summary>
        /// 保存跨区调拨发货单明细
        /// </summary>
        [ApiAttr("business.msell.sub.save", "保存跨区调拨发货单明细表")]
        public void SaveSub()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                // data_style holds one style row as a JSON object. data_sub holds that style's
                // size lines as a JSON array.
                DbObject style = JsonHelper.JsonToDbObject(this.self.Get("data_style").Value);
                DbArray arr = JsonHelper.JsonToDbArray(this.self.Get("data_sub").Value);

                // The style's id serves as the u_msellstyle key and as the style_code of every
                // inserted line. It is bound to both @id and @style_code below.
                string styleCode = style.GetString("id");
                this.self.CheckStringParams("款式明细", styleCode, true, EnumErrorCode.EC_Param_NotNull);

                // The bill number comes from the "code" parameter even though the variable is
                // named id. It is bound to @code.
                string id = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", id, true, EnumErrorCode.EC_Param_NotNull);

                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                fc.CheckBillStates(dbBase, id);

                DAMoveSell da = new DAMoveSell();

                dbBase.BeginTransaction();

                StringBuilder sb = new StringBuilder();
                // The batch first deletes this style row and all of its lines on the bill, then
                // inserts them again. Saving therefore replaces instead of merging: if a style had
                // 3 size lines and data_sub now sends 2, only those 2 remain after commit.
                sb.AppendLine("delete from u_msellstyle where id=@id;\r\ndelete from u_msellsub where code = @code and style_code=@id;");
                sb.AppendLine("insert into u_msellstyle(id,code,boxid,style_id,x_price,discount,s_price,nums,j_price,j_cost,comment,\r\n" +
                    "    get_s_price,get_x_price,get_discount)\r\n" +
                    "values(@id,@code,@boxid,@style_id,@x_price,@discount,@s_price,@nums,@j_price,@j_cost,@comment,\r\n" +
                    "    @get_s_price,@get_x_price,@get_discount);");

                //新增款式明细
                foreach (DbObject item in arr)
                {
                    // A clothing_id that is "0" or empty is passed to ShowRaiseMessage with a
                    // not-found message.
                    if (item.GetString("clothing_id").Equals("0") || item.GetString("clothing_id").Equals(""))
                        this.self.ShowRaiseMessage("未找到此货号，请重新输入！");
                    // Each line gets its own self.NewId. clothing_id is inlined as a quoted
                    // literal with single quotes doubled, and nums is inlined through GetInt32, so
                    // a value of 5 becomes the literal 5. The price, discount and comment columns
                    // bind the style-level parameters, so every line of one style gets the style's
                    // values.
                    sb.AppendLine(string.Format("insert into u_msellsub(id,code,style_code,clothing_id,\r\n" +
                        "nums,j_cost,j_price,x_price,discount,s_price,comment,\r\n" +
                        "get_s_price,get_x_price,get_discount)values(\r\n" +
                        "'{0}',@code,@style_code,'{1}',{2},@j_cost,@j_price,@x_price,@discount,@s_price,@comment,\r\n" +
                        "@get_s_price,@get_x_price,@get_discount);", this.self.NewId, item.GetString("clothing_id").Replace("'", "''"),
                        item.GetInt32("nums")));
                }

                // All the deletes and inserts run in one Execute call with a single parameter
                // object. The style row's nums comes from data_style and not from the lines.
                dbBase.Execute(sb.ToString(), new
                {
                    id = styleCode,
                    code = id,
                    style_code = styleCode,
                    boxid = style.GetString("boxid"),
                    style_id = style.GetString("style_id"),
                    x_price = style.GetValue("x_price"),
                    discount = style.GetValue("discount"),
                    s_price = style.GetValue("s_price"),
                    nums = style.GetValue("nums"),
                    j_price = style.GetValue("j_price"),
                    j_cost = style.GetValue("j_cost"),
                    comment = style.GetString("comment"),
                    get_x_price = style.GetValue("get_x_price"),
                    get_s_price = style.GetValue("get_s_price"),
                    get_discount = style.GetValue("get_discount")
                });

                //刷新主表
                da.updatesummany(dbBase, id);

                // Commit follows the summary refresh, so the lines and the main bill's totals are
                // stored together.
                dbBase.Commit();
            }
        }
        /// <summary>
        /// 删除跨区调拨发货单款式明细
        /// </summary>
        [ApiAttr("business.msell.sub.del", "删除跨区调拨发货单明细表")]
        public void DelSub()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                // id is the detail row to remove and code is the bill it belongs to. The state
                // check is made against code.
                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("明细编号", id, true, EnumErrorCode.EC_Param_NotNull);

                string code = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);

                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                fc.CheckBillStates(dbBase, code);

                dbBase.BeginTransaction();

                //删除明细
                da.delformlist(dbBase, id, code);
                // delformlist receives both id and code, and delsub receives only id. Both run in
                // the transaction together with the summary refresh that follows.
                da.delsub(dbBase, id);

                //刷新主表
                da.updatesummany(dbBase, code);

                // Nothing is committed unless both deletes and the refresh return.
                dbBase.Commit();
            }
        }
        /// <summary>
        /// 编辑跨区调拨发货单明细
        /// </summary>
        [ApiAttr("business.msell.sub.edit", "编辑跨区调拨发货单明细")]
        public void EditSub()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                // The detail id is read from the request body, while the bill number comes from
                // the separate "code" parameter.
                DbObject ddo = this.self.GetDbObject;

                string id = ddo.GetString("id");
                this.self.CheckStringParams("明细编号", id, true, EnumErrorCode.EC_Param_NotNull);

                string code = this.self.Get("code").Value;
                this.self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);

                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                fc.CheckBillStates(dbBase, code);

                // Only the price, discount and comment fields are edited here. Quantities are not
                // part of this update.
                var data = new
                {
                    x_price = ddo.GetValue("x_price"),
                    discount = ddo.GetValue("discount"),
                    s_price = ddo.GetValue("s_price"),
                    j_price = ddo.GetValue("j_price"),
                    j_cost = ddo.GetValue("j_cost"),
                    comment = ddo.GetValue("comment"),
                    get_s_price = ddo.GetValue("get_s_price"),
                    get_x_price = ddo.GetValue("get_x_price"),
                    get_discount = ddo.GetValue("get_discount")
                };

                // The transaction opens after validation and the state check, and covers editsub
                // and the summary refresh.
                dbBase.BeginTransaction();

                //修改明细
                da.editsub(dbBase, data, id);

                //刷新主表
                da.updatesummany(dbBase, code);

                dbBase.Commit();
            }
        }
        #endregion

        #region 单据状态

        /// <summary>
        /// 修改单据状态
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.states.edit", "编辑跨区调拨发货单状态")]
        public void EditStates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DbObject ddo = self.GetDbObject;
                string id = ddo.GetString("id");
                // date and cmt are passed only to ChkSure and Sure. UnChksure and UnSure take only
                // the id.
                DateTime date = ddo.GetDateTime("date");
                string cmt = ddo.GetString("comment");
                int states = ddo.GetInt32("states");

                // states is read with GetInt32 and checked with CheckIntParams before the switch.
                this.self.CheckIntParams("状态", states, true, EnumErrorCode.EC_Param_NotNull);
                this.self.CheckStringParams("单据编号", id, true, EnumErrorCode.EC_Param_NotNull);

                // DSMsell is built from the request Params and shares this call's dbBase for every
                // state change.
                DSMsell msell = new DSMsell(this.self.Params);

                dbBase.BeginTransaction();
                // 1 audits, 2 posts, 3 reverses the audit and 4 reverses the posting. A value of
                // 0, or any value not listed, calls nothing, so the transaction is opened and
                // committed with no change.
                switch (states)
                {
                    case 0://未登账
                        break;
                    case 1://审核
                        msell.ChkSure(dbBase, id, date, cmt);//审核
                        break;
                    case 2://登帐
                        msell.Sure(dbBase, id, date, cmt);//登帐
                        break;
                    case 3://反审核
                        msell.UnChksure(dbBase, id);
                        break;
                    case 4://反登帐
                        msell.UnSure(dbBase, id);
                        break;
                }
                dbBase.Commit();
            }
        }

        #endregion 单据状态

        #region 收货

        /// <summary>
        /// 修改单据收货状态,审核，登账，反审核,反登帐
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msellget.states.edit", "编辑跨区调拨收货状态")]
        public void EditgetEditstates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                // Here the transaction opens before the id is checked. A failed check throws
                // before Commit is reached.
                dbBase.BeginTransaction();
                string code = self.Get("id").Value;
                self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);
                DAMoveSell da = new DAMoveSell();
                int states = self.Get("states").ToInt32();
                string cmt = self.Get("comment").Value;
                DateTime date = self.Get("date").ToDateTime();

                // stDataO always carries states 2 together with the requested id and date,
                // whatever state was asked for. CheckForm validates it for form type
                // FormType_GetMoveSell.
                DbObject stDataO = new DbObject();
                stDataO.Add("id", code);
                stDataO.Add("date", date);
                stDataO.Add("states", 2);
                BLFormStatesCheckCommon stateCheck = new BLFormStatesCheckCommon(this.self.Params);

                stateCheck.CheckForm(dbBase, EnumFormType.FormType_GetMoveSell, stDataO);
                // check_status supplies the three flags tested below: sure for dispatch posting,
                // getchk_sure for receipt audit and get_sure for receipt posting.
                DbObject duinfo = da.check_status(dbBase, code);//验证单据状态

                switch (states)
                {
                    // A receipt audit needs the dispatch side posted and neither receipt flag set.
                    // For example, sure=1, getchk_sure=0 and get_sure=0 passes.
                    case 1://审核
                        if (duinfo.GetInt32("sure") == 0) throw new ResultException("单据未登帐，不允许收货审核！");
                        if (duinfo.GetInt32("getchk_sure") > 0) throw new ResultException("单据已审核！");
                        if (duinfo.GetInt32("get_sure") > 0) throw new ResultException("单据已登帐！");
                        BLFormSureDomain cs = new BLFormSureDomain(this.self.Params, dbBase);
                        cs.ChkSureMoveSellGet(EnumFormSureType.FormSure_GetChkSure, code, date, cmt);
                        break;
                    // Receipt posting needs the receipt audit and no earlier posting. With the
                    // flags from the audit example, this case throws because getchk_sure is still
                    // 0.
                    case 2://登帐
                        if (duinfo.GetInt32("getchk_sure") == 0) throw new ResultException("单据未审核！");
                        if (duinfo.GetInt32("get_sure") > 0) throw new ResultException("单据已登帐！");
                        BLFormSureDomain dz = new BLFormSureDomain(this.self.Params, dbBase);
                        dz.ChkSureMoveSellGet(EnumFormSureType.FormSure_GetSure, code, date, cmt);
                        break;
                    // Reversing the audit is refused while the receipt is posted or when it was
                    // never audited. So the reversals must go in the order 4 then 3, the reverse
                    // of 1 then 2.
                    case 3://反审核
                        // The reversal cases report through self.ThrowException, while the audit
                        // and posting cases throw ResultException directly.
                        if (duinfo.GetInt32("get_sure") > 0) this.self.ThrowException("单据已登帐！");
                        if (duinfo.GetInt32("getchk_sure") == 0) this.self.ThrowException("单据已反审核！");
                        BLFormSureDomain fa = new BLFormSureDomain(this.self.Params, dbBase);
                        fa.ChkSureMoveSellGet(EnumFormSureType.FormSure_UnChkGetSure, code, date, cmt);
                        break;
                    case 4://反登帐
                        // Reversing the posting needs only get_sure to be set. Audit status is not
                        // checked here.
                        if (duinfo.GetInt32("get_sure") == 0) this.self.ThrowException("单据已反登帐！");
                        // Each case builds its own BLFormSureDomain on the same dbBase. The cases
                        // differ only in the EnumFormSureType they pass to ChkSureMoveSellGet.
                        BLFormSureDomain fz = new BLFormSureDomain(this.self.Params, dbBase);
                        fz.ChkSureMoveSellGet(EnumFormSureType.FormSure_UnGetSure, code, date, cmt);
                        break;
                    // An unrecognised state makes no change but still commits the empty
                    // transaction.
                    default:
                        break;
                }
                dbBase.Commit();
            }
        }

        /// <summary>
        /// 收货获取调拨款式信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.getdpt.style.get", "获取收货地款式明细")]
        public CloudDataEntity QueryGetStyle()
        {
            CloudDataEntity entity = new CloudDataEntity();
            string id = self.Get("id").Value;
            // Unlike QueryStyle, validation happens before any connection is opened.
            self.CheckStringParams("单据编号", id, true, EnumErrorCode.EC_Param_NotNull);
            using (DbBase dbBase = GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                // The bill number is passed to getGetstyle as a parameter object named code. The
                // DbArray it returns is serialized as the response data.
                entity.Data = JsonHelper.ModelToJson<DbArray>(da.getGetstyle(dbBase, new { code = id }));
            }
            return entity;
        }

        /// <summary>
        /// 收货方更新价格
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.getdpt.price.update", "更新收货方价格")]
        public void UpdateGetStylePrice()
        {
            string code = self.Get("id").Value;
            self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);

            using (DbBase dbBase = self.GetDbBase())
            {
                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                fc.CheckBillStates(dbBase, code);
                DAMoveSell da = new DAMoveSell();

                dbBase.BeginTransaction();
                // The request body is an array of rows. Each row needs an id, get_s_price and
                // get_discount.
                DbArray arr = self.GetDbArray;
                foreach (DbObject child in arr)
                {
                    // Only the receiver's sale price and discount are sent. Each row's values are
                    // read as decimals and applied per detail id within this bill.
                    da.updateGetPrice(dbBase, new
                    {
                        get_s_price = child.GetDecimal("get_s_price"),
                        get_discount = child.GetDecimal("get_discount")
                    }, child.GetString("id"), code);
                }

                //刷新主表
                da.updatesummany(dbBase, code);

                // All row updates and the summary refresh commit as one unit.
                dbBase.Commit();
            }
        }
        #endregion 收货

        #region 批量删除
        /// <summary>
        /// 批量删除跨区调拨单单
        /// </summary>
        [ApiAttr("business.msell.batch.item.del", "批量删除跨区调拨单")]
        public void BatchDel()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DbArray ids = JsonHelper.JsonToDbArray(this.self.Get("id").Value);
                // The ids are joined with "','" into an IN-list fragment; an empty list yields an
                // empty string, which is rejected here. As in Del, each bill's state is checked and
                // bills raised from a plan give their quantities back to it.
                string in_id = sfStringHelper.GetArrayJoinStr(ids, "id", "','");
                this.self.CheckStringParams("单据编号", in_id, true, EnumErrorCode.EC_Param_NotNull);

                DAMoveSell da = new DAMoveSell();
                BLFormCheckPublic fc = new BLFormCheckPublic(this.self.Params);
                DbArray plans = new DbArray();
                // State checks and plan lookups run before the transaction opens. One refused bill
                // therefore throws before any bill in the list is deleted.
                foreach (DbObject o in ids)
                {
                    fc.CheckBillStates(dbBase, o.GetString("id"));
                    DbObject ddo = da.GetMSellPlanInfo(dbBase, o.GetString("id"));
                    if (ddo != null) plans.Add(ddo);
                }

                dbBase.BeginTransaction();

                // A single batchdel call removes every listed bill through the IN-list string, not
                // one call per id.
                da.batchdel(dbBase, in_id, (int)EnumFormType.FormType_Msell);

                BLFormTmBoxPublic bl = new BLFormTmBoxPublic();
                bl.BatchDel(dbBase, in_id);

                // The plan give-back follows the same P1007006 switch as Del, and OvSureMsell is
                // called once for each plan collected above.
                if (plans.Count > 0 && this.self.SystemParams.GetBoolean("P1007006"))
                {
                    DSMovePlan dsplan = new DSMovePlan(this.self.Params);
                    foreach (DbObject ddo in plans) dsplan.OvSureMsell(dbBase, ddo.GetString("cz_id"));
                }

                dbBase.Commit();
            }
        }
        #endregion

        #region 跨区调拨复核
        /// <summary>
        /// 复核-查询单据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.fhdata.page.get", "复核-查询单据")]
        public CloudDataEntity FHGetData()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // Unlike Query, no filter_d_type is forced here. The request parameters reach query2
            // unchanged.
            DbPageTable dt = QueryData2();
            entity.Data = dt.ToJson();
            entity.RecordCount = dt.RecordCount;
            return entity;
        }

        /// <summary>
        /// 复核单据-获取款式明细
        /// </summary>
        [ApiAttr("business.msell.fhdata.sub.get", "复核-获取单据明细")]
        public CloudDataEntity GetfhDataSub()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                // The id is not passed through CheckStringParams. An unknown id is stopped only by
                // the emptiness check on getItem.
                string id = this.self.Get("id").Value;
                DbObject items = da.getItem(dbBase, id);

                //判断单据是否存在
                if (items.IsEmpty())
                {
                    throw new Cloud.Public.Entity.ResultException("单据不存在，不允许此操作！");
                }
                // The response holds the getFormSub result, while the getItem row is used only to
                // confirm the bill exists.
                entity.Data = JsonHelper.ModelToJson<object>(da.getFormSub(dbBase, id));
            }

            return entity;
        }

        /// <summary>
        /// 修改单据状态
        /// </summary>
        [ApiAttr("business.msell.fhdata.states.edit", "复核-单据状态修改")]
        public void FhDataStatesEdit()
        {
            string code = self.Get("id").Value;
            self.CheckStringParams("单据编号", code, true, EnumErrorCode.EC_Param_NotNull);

            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();
                // Checks run in order: the bill exists, it is posted, and then neither the sending
                // depot (setdepot_id) nor the receiving depot (depot_id) is locked as of the
                // bill's sure_date.
                DbObject items = da.getItem(dbBase, code);
                //判断单据是否存在
                if (items.IsEmpty())
                {
                    throw new Cloud.Public.Entity.ResultException("单据不存在，不允许此操作！");
                }

                //判断单据是否登账
                if (items.GetInt32("sure") == 0)
                {
                    throw new Cloud.Public.Entity.ResultException("单据没有登帐，不允许此操作！");
                }

                BLFormCheckDomain fcd = new BLFormCheckDomain();
                //判断发货地是否锁帐
                if (fcd.CheckDepotLock(dbBase, items.GetString("setdepot_id"), items.GetDateTime("sure_date")))
                {
                    throw new Cloud.Public.Entity.ResultException("发货地已锁帐，不允许此操作！");
                }

                //判断收货地是否锁帐
                if (fcd.CheckDepotLock(dbBase, items.GetString("depot_id"), items.GetDateTime("sure_date")))
                {
                    throw new Cloud.Public.Entity.ResultException("收货地已锁帐，不允许此操作！");
                }

                // getchk_sure is taken straight from the states parameter, with the current date
                // and user name. No domain class is called and no transaction is opened, so only
                // these three columns change.
                var dobj = new
                {
                    getchk_sure = this.self.Get("states").AsInt32,
                    getchk_date = this.self.GetDate,
                    getchk_operator = this.self.UserName
                };

                // The update on u_msell is keyed by id equal to the bill number.
                self.TableUpdate(dbBase, "u_msell", dobj, new { id = code });
            }
        }

        /// <summary>
        /// 单据修改价格
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.msell.fhdata.price.edit", "复核-单据修改价格")]
        public CloudDataEntity FhFormPriceEdit()
        {
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                DAMoveSell da = new DAMoveSell();

                string code = self.Get("id").Value;
                // An unknown code is stopped only by the emptiness check, since code is not passed
                // through CheckStringParams. Unlike FhDataStatesEdit, the posting flag is not
                // checked here.
                DbObject items = da.getItem(dbBase, code);
                //判断单据是否存在
                if (items.IsEmpty())
                {
                    throw new Cloud.Public.Entity.ResultException("单据不存在，不允许此操作！");
                }


                BLFormCheckDomain fcd = new BLFormCheckDomain();
                //判断发货地是否锁帐
                if (fcd.CheckDepotLock(dbBase, items.GetString("setdepot_id"), items.GetDateTime("sure_date")))
                {
                    throw new Cloud.Public.Entity.ResultException("发货地已锁帐，不允许此操作！");
                }

                //判断收货地是否锁帐
                if (fcd.CheckDepotLock(dbBase, items.GetString("depot_id"), items.GetDateTime("sure_date")))
                {
                    throw new Cloud.Public.Entity.ResultException("收货地已锁帐，不允许此操作！");
                }

                //收货方，更新客户终端售价，调拨单款式明细表，结算单价格 结算单跨区调拨金额，客户账目表发生额
                DbArray arr = self.GetDbArray;
                // idlist is one NewId shared as the pid of every u_finan_price row written by this
                // call. It is the value later passed to update_u_finan_price together with the
                // bill code.
                string idlist = self.NewId;

                dbBase.BeginTransaction();

                // One u_finan_price row is written per array element, each with its own NewId. The
                // log_ values are stored next to the x_, s_ and get_ prices.
                foreach (DbObject child in arr)
                {
                    //价格修改记录到客户价格调整
                    self.TableInsert(dbBase, "u_finan_price", new
                    {
                        id = self.NewId,
                        pid = idlist,
                        style_code = child.GetString("code"),
                        style_id = child.GetString("id"),
                        x_price = child.GetValue("x_price"),
                        discount = child.GetValue("discount"),
                        s_price = child.GetValue("s_price"),
                        nums = child.GetValue("nums"),
                        log_x_price = child.GetValue("log_x_price"),
                        log_discount = child.GetValue("log_discount"),
                        log_s_price = child.GetValue("log_s_price"),
                        get_x_price = child.GetValue("get_x_price"),
                        get_discount = child.GetValue("get_discount"),
                        get_s_price = child.GetValue("get_s_price"),
                        time = self.GetDate,
                        operator1 = self.UserName
                    });
                }
                //更新价格
                da.update_u_finan_price(dbBase, idlist, code);//调拨单款式明细表

                //计算客户账目表
                BLMerchantAccount lma = new BLMerchantAccount();
                // Account recalculation runs for the bill's parentid and then for its
                // get_parentid.
                lma.CalcMerchantAccount(dbBase, items.GetString("parentid"));
                lma.CalcMerchantAccount(dbBase, items.GetString("get_parentid"));

                BLRefreshSummary brf = new BLRefreshSummary();
                // RefreshMsell is called for this bill after the prices are updated and the
                // accounts recalculated.
                brf.RefreshMsell(dbBase, code);

                // main_data is a separate JSON parameter. Only its selltype and getselltype are
                // written back to u_msell.
                DbObject rq = JsonHelper.JsonToDbObject(self.Get("main_data").Value);//主单主要信息
                self.TableUpdate(dbBase, "u_msell", new
                {//修改主单价格方式
                    selltype = rq.GetString("selltype"),
                    getselltype = rq.GetString("getselltype")
                }, new { id = code });

                // The account recalculation, the summary refresh and the main-bill update are part
                // of the price transaction, so a failure in any of them stores no prices.
                dbBase.Commit();

                // The bill is read again after Commit, so the response reflects the updated prices
                // and price types.
                entity.Data = JsonHelper.ModelToJson<DbObject>(da.getItem(dbBase, code));
            }
            return entity;
        }

        #endregion
    }
}
