/*
 * Handles the request operations for store transfer bills, each registered under an ApiAttr key:
 * paged listing, adding, editing and deleting the bill header, saving, editing and deleting detail
 * lines, and changing send-side and receive-side states, singly or in a batch. Every method opens
 * a DbBase with self.GetDbBase inside a using block, reads request values through self, validates
 * them with CheckStringParams and hands the SQL work to DAMove or to domain services. Methods that
 * change a bill first call BLFormCheckPublic.CheckBillStates and then put their writes between
 * BeginTransaction and Commit. Each change to detail lines ends by calling updatesummany for the
 * bill code, so header totals follow the lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using BRARINO.Move.DataAccess;
using Cloud.Public.BusinessLogic.form;
using Cloud.DataService.BusinessLogic;
using Cloud.Public.DataAccess.system;
using Cloud.Domain.BusinessLogic;
using Cloud.Domain.BusinessLogic.business;
using System.Linq;

namespace BRARINO.Move.BusinessLogic
{
    /// <summary>
    /// Request handlers for transfer bills; the shared context comes from BaseBusiness through
    /// self.
    /// </summary>
    [ApiAttr("业务管理-调拨业务-仓店调拨管理")]
    public class BLMove : BaseBusiness
    {
        #region 款式明细
        [ApiAttr("business.move.style.get", "查询仓店调拨单款式明细")]
        public CloudDataEntity QueryStyle()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                // The "id" request value is required here and is passed straight to
                // DAMove.querystyle; the result is serialized to JSON as the response data.
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true, 301);
                DAMove da = new DAMove();
                result.Data = JsonHelper.ModelToJson(da.querystyle(db, id));
            }
            return result;
        }

        /// <summary>
        /// Collects bill ids from the "main_data" parameter. The response data is the text "SELECT
        /// * FROM " followed by what DAMove.PatchSeachBillDetail returns, not the rows themselves.
        /// </summary>
        [ApiAttr("business.move.patchseachbilldetail.get","批量查询单据明细")]
        public CloudDataEntity PatchSeachBillDetail()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {

                StringBuilder ids = new StringBuilder();

                // Parameters are scanned one by one because main_data is found by its Key, not
                // fetched by name.
                foreach (CloudParameter item in self.Params.Items)
                {
                    // Each parameter is serialized to JSON and read back as a DbObject so that its
                    // "Key" property can be compared.
                    if (JsonHelper.JsonToDbObject(JsonHelper.ModelToJson(item)).GetString("Key") == "main_data")
                    {
                        // The main_data value is a JSON array of bill rows; only each row's "id"
                        // is used.
                        foreach(DbObject main in (List<DbObject>)JsonHelper.JsonToDbArray(item.AsString))
                        {
                            // Every id gets a trailing comma, so ids 7 and 9 build "7,9,". TrimEnd
                            // below turns that into "7,9". With no main_data the string passed on
                            // is empty.
                            ids.Append(string.Format("{0},",main.GetString("id")));
                        }
                    }
                }

                // Same column set as ReportRegister, with 60 in place of most 80s. The id column
                // carries "COUNT" and nums carries "SUM".
                List<CloudFieldEntity> field = new List<CloudFieldEntity>();
                field.AddRange(new CloudFieldEntity[] {
					new CloudFieldEntity(101000,"id","序号",60,"","COUNT",true,false,0),
                    new CloudFieldEntity(101001,"st_type","款式种类",60,"","",true,false,0),
                    new CloudFieldEntity(101002,"st_pitch","款式定位",60,"","",true,false,0),
                    new CloudFieldEntity(101003,"st_xl","款式小类",60,"","",true,false,0),
                    new CloudFieldEntity(101004,"style_code","款式编码",60,"","",true,false,0),
                    new CloudFieldEntity(101005,"style_name","款式名称",60,"","",true,false,0),
                    new CloudFieldEntity(101006,"color_code","颜色编码",60,"","",true,false,0),
                    new CloudFieldEntity(101007,"color_name","颜色名称",60,"","",true,false,0),
                    new CloudFieldEntity(101008,"size_code","尺码",60,"","",true,false,0),
                    new CloudFieldEntity(101010,"sku_code","店铺编码",60,"","",true,false,0),
                    new CloudFieldEntity(101011,"depot_name","店铺名称",60,"","",true,false,0),
                    new CloudFieldEntity(101012,"code","单号",60,"","",true,false,0),
                    new CloudFieldEntity(101013,"nums","数量",60,"","SUM",true,false,0)
                });

                DAMove da = new DAMove();

                result.Data = string.Format("SELECT * FROM {0}", da.PatchSeachBillDetail(db, ids.ToString().TrimEnd(',')));
                
            }

            return result;
        }

        /// <summary>
        /// Returns only the column definitions for the batch detail query, as JSON, without opening
        /// a database connection.
        /// </summary>
        [ApiAttr("business.move.patchseachbilldetail.filter", "批量查询单据明细-字段")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity result = new CloudDataEntity();

            List<CloudFieldEntity> field = new List<CloudFieldEntity>();
            field.AddRange(new CloudFieldEntity[] {
					new CloudFieldEntity(101000,"id","序号",60,"","COUNT",true,false,0),
                    new CloudFieldEntity(101001,"st_type","款式种类",80,"","",true,false,0),
                    new CloudFieldEntity(101002,"st_pitch","款式定位",80,"","",true,false,0),
                    new CloudFieldEntity(101003,"st_xl","款式小类",80,"","",true,false,0),
                    new CloudFieldEntity(101004,"style_code","款式编码",80,"","",true,false,0),
                    new CloudFieldEntity(101005,"style_name","款式名称",80,"","",true,false,0),
                    new CloudFieldEntity(101006,"color_code","颜色编码",80,"","",true,false,0),
                    new CloudFieldEntity(101007,"color_name","颜色名称",80,"","",true,false,0),
                    new CloudFieldEntity(101008,"size_code","尺码",60,"","",true,false,0),
                    new CloudFieldEntity(101010,"sku_code","店铺编码",80,"","",true,false,0),
                    new CloudFieldEntity(101011,"depot_name","店铺名称",80,"","",true,false,0),
                    new CloudFieldEntity(101012,"code","单号",60,"","",true,false,0),
                    new CloudFieldEntity(101013,"nums","数量",60,"","SUM",true,false,0)
                });

            result.Data = JsonHelper.ModelToJson(field);
            
            return result;
        }

        /// <summary>
        /// Returns the detail quantities for one style row. The "id" request value is validated
        /// under the label 款式id.
        /// </summary>
        [ApiAttr("business.move.sub.get", "查询仓店调拨单明细数量")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAMove da = new DAMove();
                string style_id = self.Get("id").Value;
                self.CheckStringParams("款式id", style_id, true, 301);
                result.Data = JsonHelper.ModelToJson(da.querysub(db, style_id));
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Paged listing of transfer bills. Which DAMove query is used depends on the calling menu.
        /// </summary>
        [ApiAttr("business.move.page.get", "分页查询仓店调拨单")]
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbo = self.GetDbBase())
            {
                DAMove pp = new DAMove();
                DbArray dbarray = self.GetDbArray;
                // Menu 3001018 is the only one routed to query2; every other menu uses query. Both
                // branches take the same inputs and fill the result the same way.
                if (self.MenuId == 3001018)
                {
                    DbPageTable dpt = new DbPageTable();
                    // PageIndex comes from the "pageindex" request value. The DbPageTable returned
                    // by DAMove replaces the local one, and its RecordCount goes into the result.
                    dpt.PageIndex = self.Get("pageindex").ToInt32();
                    dpt = pp.query2(dbo, dpt, self.Params, dbarray);
                    result.Data = dpt.ToJson();
                    result.RecordCount = dpt.RecordCount;
                }
                else
                {
                    DbPageTable dpt = new DbPageTable();
                    dpt.PageIndex = self.Get("pageindex").ToInt32();
                    dpt = pp.query(dbo, dpt, self.Params, dbarray);
                    result.Data = dpt.ToJson();
                    result.RecordCount = dpt.RecordCount;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a bill header with zero totals and returns its generated code. Detail lines are
        /// added later through SaveSub.
        /// </summary>
        [ApiAttr("business.move.item.add", "新增仓店调拨单")]
        public CloudDataEntity Add()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbo = self.GetDbBase())
            {
                // When system parameter P1002012 is on, direct creation is always refused. The
                // exception message says such bills must be made with reference to a notice.
                if (SystemParamsHelper.GetParams().GetBoolean("P1002012"))
                {
                    throw new ResultException("同区调拨发货单必须参照通知单");
                }

                DAMove da = new DAMove();
                DbObject para = self.GetDbObject;
                DASystemFormBill bill = new DASystemFormBill();
                int d_type = para.GetInt32("d_type");

                // The bill code is generated by DASystemFormBill.GetID for form type 移仓发货通知单,
                // using the current user and the client-supplied id.
                string code = bill.GetID(dbo, EnumFormType.移仓发货通知单, self.UserId, para.GetString("id"));

                // The header starts with every sum and the discount at 0. Only updatesummany,
                // called after detail changes, refreshes the totals. Creation time and creator
                // come from the session, not from the request.
                var par = new
                {

                    id = para.GetString("id"),
                    states = para.GetValue("states"),
                    code = code,
                    bill = para.GetValue("bill"),
                    cz_id = para.GetValue("cz_id"),
                    cz_code = para.GetValue("cz_code"),
                    selltype = para.GetValue("selltype"),
                    salestype = para.GetValue("salestype"),
                    getselltype = para.GetValue("getselltype"),
                    d_type = d_type,
                    setmerchant_id = para.GetString("setmerchant_id"),
                    setdepot_id = para.GetString("setdepot_id"),
                    depot_id = para.GetString("depot_id"),
                    merchant_id = para.GetString("merchant_id"),
                    set_date = para.GetValue("set_date"),
                    get_date = para.GetValue("get_date"),
                    setdate = self.GetDate,
                    comment = para.GetValue("comment"),
                    backrate = para.GetValue("backrate"),
                    backdate = para.GetValue("backdate"),
                    sum_backmoney = 0,
                    sum_nums = 0,
                    sum_jmoney = 0,
                    sum_xmoney = 0,
                    discount = 0,
                    createtime = self.GetDate,
                    creator_id = self.UserId,
                    creator = self.UserName,
                    TmId = self.NewId
                };

                // Checks run after the code is generated but before the insert, so a missing depot
                // or sending warehouse stops the add before da.add runs.
                self.CheckStringParams("id", par.id, true, 301);
                self.CheckStringParams("单据编号", code, true, 301);
                self.CheckStringParams("店铺", par.depot_id, true, 301);
                self.CheckStringParams("发货仓库", par.setdepot_id, true, 301);

                da.add(dbo, par);

                // The generated code, not the id, is returned so the client can show the bill
                // number.
                result.Data = par.code;
            }

            return result;
        }

        /// <summary>
        /// Updates the header fields of an existing bill. Code and states are not part of the
        /// update.
        /// </summary>
        [ApiAttr("business.move.item.edit", "编辑仓店调拨单")]
        public void Edit()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                DAMove pp = new DAMove();
                DbObject para = self.GetDbObject;

                string id = para.GetString("id");

                self.CheckStringParams("单据编号", id, true, 301);

                //检查单据状态，是否审核，是否关闭
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                // The state check runs before the fields are read, so a bill in a state that
                // CheckBillStates rejects is never edited.
                blPublic.CheckBillStates(dbo, id);

                // Only these fields are written. States, code, cz_id and the totals keep their
                // stored values.
                var par = new
                {
                    bill = para.GetValue("bill"),
                    selltype = para.GetValue("selltype"),
                    salestype = para.GetValue("salestype"),
                    getselltype = para.GetValue("getselltype"),
                    setmerchant_id = para.GetString("setmerchant_id"),
                    setdepot_id = para.GetString("setdepot_id"),
                    depot_id = para.GetString("depot_id"),
                    merchant_id = para.GetString("merchant_id"),
                    set_date = para.GetValue("set_date"),  //通知上柜时间
                    get_date = para.GetValue("get_date"), //截至收货时间
                    comment = para.GetValue("comment"), 
                    backrate = para.GetValue("backrate"),
                    backdate = para.GetValue("backdate"),
                    modifytime = self.GetDate,
                    modifier = self.UserName
                };

                self.CheckStringParams("店铺编号", par.depot_id, true, 301);
                self.CheckStringParams("发货仓库", par.setdepot_id, true, 301);

                pp.edit(dbo, par, id);
            }
        }

        /// <summary>
        /// Deletes one bill with its barcode boxes and, when it came from a plan, may call the plan
        /// service to hand quantities back.
        /// </summary>
        [ApiAttr("business.move.item.del", "删除仓店调拨单")]
        public void Del()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("单据编号", id, true, 301);

            using (DbBase dbo = self.GetDbBase())
            {
                //检查单据状态，是否审核，是否关闭
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                // The state check runs outside the transaction, before any delete.
                blPublic.CheckBillStates(dbo, id);

                dbo.BeginTransaction();

                DAMove pp = new DAMove();

                //获取计划信息
                DbObject o_plan = pp.GetMovePlanInfo(dbo, id);
                // The plan link in o_plan is read before this delete, so cz_id is still available
                // for the plan step below.
                pp.del(dbo, id, (int)EnumFormType.移仓发货通知单);

                //条码箱删除
                BLFormTmBoxPublic tm = new BLFormTmBoxPublic();
                // Barcode box records for the bill are deleted in the same transaction as the
                // bill.
                tm.Del(dbo, id);

                //是否计划单
                if (o_plan != null)
                {
                    //是否产生计划
                    if (self.SystemParams.GetBoolean("P1007005"))
                    {
                        // P1007005 decides whether the plan is reopened through OvSureMove with
                        // the cz_id captured before the delete.
                        DSMovePlan p = new DSMovePlan(self.Params);
                        p.OvSureMove(dbo, o_plan.GetString("cz_id"));
                    }
                }

                // The bill, box and plan changes are committed together.
                dbo.Commit();
            }
        }

        /// <summary>
        /// Replaces one style row and all of its size lines in one batch: the old rows are deleted
        /// and new ones inserted, then the header totals are refreshed.
        /// </summary>
        [ApiAttr("business.move.sub.save", "保存仓店调拨单明细表")]
        public void SaveSub()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                // data_style holds the style row and data_sub the per-size lines, both sent as
                // JSON strings.
                DbObject para = JsonHelper.JsonToDbObject( self.Get("data_style").Value);
                DbArray data_sub = JsonHelper.JsonToDbArray( self.Get("data_sub").Value);
                string code = self.Get("code").Value;
                self.CheckStringParams("单据编号", code, true, 301);

                //检查单据状态，是否审核，是否关闭
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                blPublic.CheckBillStates(dbo, code);

                // The style row id doubles as the style_code of every line below, which links the
                // lines to their style row.
                string id = para.GetString("id");
                self.CheckStringParams("款式明细", id, true, 301);

                DAMove da = new DAMove();

                // The transaction opens after validation. The deletes and inserts are sent as one
                // SQL text, so they succeed or fail together.
                dbo.BeginTransaction();

                StringBuilder sql = new StringBuilder();
                // The existing style row and its lines are removed first, so saving the same id
                // twice gives a replacement rather than duplicate rows.
                sql.AppendLine("delete from u_movestyle where id=@id;\r\n" +
                    "delete from u_movesub where code = @code and style_code=@id;");
                // The style row insert is appended once, ahead of the line inserts.
                sql.AppendLine(@"insert into u_movestyle(id,code,boxid,style_id,x_price,discount,s_price,nums,j_price,j_cost,comment, 
get_s_price,get_x_price,get_discount)
values(@id,@code,@boxid,@style_id,@x_price,@discount,@s_price,@nums,@j_price,@j_cost,@comment,
 @get_s_price,@get_x_price,@get_discount);");

                // Each line gets its own new id, its clothing_id and its nums. Every price,
                // discount and comment comes from the style row's parameters, so all lines share
                // them.
                foreach (DbObject item in data_sub)
                {
                    // A clothing_id of "0" or empty causes the not-found message to be raised
                    // before this line's insert is appended.
                    if (item.GetString("clothing_id").Equals("0") || item.GetString("clothing_id").Equals("")) {
                        self.ShowRaiseMessage("未找到此货号，请重新输入！");
                    }
                    // Single quotes in clothing_id are doubled so the value stays inside its
                    // string literal, and nums is inserted as an integer from GetInt32. For
                    // example, clothing_id A'1 becomes 'A''1'.
                    sql.AppendLine(string.Format(@"insert into u_movesub(id,code,style_code,clothing_id,
nums,j_cost,j_price,x_price,discount,s_price,comment,
get_s_price,get_x_price,get_discount)values(
'{0}',@code,@style_code,'{1}',{2},@j_cost,@j_price,@x_price,@discount,@s_price,@comment,
@get_s_price,@get_x_price,@get_discount);",
                    self.NewId,
                    (item.GetString("clothing_id") ?? "").Replace("'", "''"),
                    item.GetInt32("nums")));
                }

                // id and style_code get the same value, so the delete's style_code=@id and the
                // line inserts match the same style row.
                dbo.Execute(sql.ToString(), new
                {
                    id = id,
                    code = code,
                    style_code = id,
                    boxid = para.GetString("boxid"),
                    style_id = para.GetString("style_id"),
                    x_price = para.GetValue("x_price"),
                    discount = para.GetValue("discount"),
                    s_price = para.GetValue("s_price"),
                    nums = para.GetValue("nums"),
                    j_price = para.GetValue("j_price"),
                    j_cost = para.GetValue("j_cost"),
                    comment = para.GetString("comment"),
                    get_x_price = para.GetValue("get_x_price"),
                    get_s_price = para.GetValue("get_s_price"),
                    get_discount = para.GetValue("get_discount")
                 });

                //汇总数据
                da.updatesummany(dbo, code);

                // The commit comes after updatesummany, so the header totals are saved together
                // with the lines.
                dbo.Commit();

            }
        }

        /// <summary>
        /// Deletes one detail entry of a bill and refreshes the bill totals.
        /// </summary>
        [ApiAttr("business.move.sub.del", "删除仓店调拨单明细表")]
        public void DelSub()
        {

            using (DbBase dbo = self.GetDbBase())
            {
                DAMove da = new DAMove();

                string id = self.Get("id").Value;
                self.CheckStringParams("明细编号", id, true, 301);

                string code = self.Get("code").Value;
                self.CheckStringParams("单据编号", code, true, 301);

                //检查单据状态，是否审核，是否关闭
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                // The state check uses the bill code, not the detail id.
                blPublic.CheckBillStates(dbo, code);

                dbo.BeginTransaction();

                // delformlist runs before delsub, then updatesummany recalculates from what
                // remains, all in one transaction.
                da.delformlist(dbo, id, code);
                da.delsub(dbo, id);
                da.updatesummany(dbo, code);
                dbo.Commit();
            }
        }

        /// <summary>
        /// Edits prices, discount and comment of one detail entry. Quantity is not among the
        /// editable fields.
        /// </summary>
        [ApiAttr("business.move.sub.edit", "编辑仓店调拨单明细")]
        public void EditSub()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                DAMove da = new DAMove();
                DbObject para = self.GetDbObject;
                string id = para.GetString("id");
                self.CheckStringParams("明细编号", id, true, 301);

                string code = self.Get("code").Value;
                self.CheckStringParams("单据编号", code, true, 301);

                //检查单据状态，是否审核，是否关闭
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                blPublic.CheckBillStates(dbo, code);

                // Only these six fields reach editsub, so nums and the links of the entry stay as
                // stored.
                var par = new
                {
                    x_price = para.GetValue("x_price"),
                    discount = para.GetValue("discount"),
                    s_price = para.GetValue("s_price"),
                    j_price = para.GetValue("j_price"),
                    j_cost = para.GetValue("j_cost"),
                    comment = para.GetValue("comment")
                };

                // The edit and the total refresh share one transaction, so the header never keeps
                // totals from before the edit.
                dbo.BeginTransaction();

                da.editsub(dbo, par, id);
                da.updatesummany(dbo, code);
                dbo.Commit();
            }
        }

        /// <summary>
        /// Moves the send side of a bill through its states: 1 audit, 2 post, 3 undo audit, 4 undo
        /// post.
        /// </summary>
        [ApiAttr("business.move.states.edit", "编辑仓店调拨单状态")]
        public void EditStates()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                DbObject para = self.GetDbObject;

                string id = para.GetString("id");
                // date and comment are passed only to ChkSure and Sure; the undo calls use just
                // the id.
                DateTime date = para.GetDateTime("date");
                string comment = para.GetString("comment");
                int states = para.GetInt32("states");
                self.CheckIntParams("状态", states, true, 301);
                self.CheckStringParams("单据编号", id, true, 301);
                DSMove ds = new DSMove(self.Params);

                dbo.BeginTransaction();

                // For 0 and for any value outside 1 to 4 no branch runs, and the empty transaction
                // is committed.
                switch (states)
                {
                    case 0://保存               
                        break;
                    case 1://审核
                        ds.ChkSure(dbo, id, date, comment);
                        break;
                    case 2://登账
                        ds.Sure(dbo, id, date, comment);
                        break;
                    case 3://反审核
                        ds.UnChksure(dbo, id);
                        break;
                    case 4://反登账
                        ds.Unsure(dbo, id);
                        break;
                }

                // Commits whatever the DSMove call wrote.
                dbo.Commit();

            }
        }

        /// <summary>
        /// Moves the receive side of a bill through its states. Type 1 is receive audit, 2 undoes
        /// it, 3 posts the receipt and 4 undoes the posting.
        /// </summary>
        [ApiAttr("business.moveget.states.edit", "编辑仓店调拨收货状态")]
        public void EditgetEditstates()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                // The transaction opens before any check, so the form check and the domain call
                // all run inside it.
                dbo.BeginTransaction();

                string id = self.Get("id").Value;
                self.CheckStringParams("单据编号", id, true, 301);

                DAMove da = new DAMove();

                int type = self.Get("states").ToInt32();
                string comment = self.Get("comment").Value;
                DateTime date = self.Get("date").ToDateTime();

                // The object passed to CheckForm always carries states 2, whatever type was
                // requested.
                DbObject dbobj = new DbObject();
                dbobj.Add("id", id);
                dbobj.Add("date", date);
                dbobj.Add("states", 2);

                BLFormStatesCheckCommon ch = new BLFormStatesCheckCommon(self.Params);
                // The common form check runs against form type 仓店调拨收货单 with the id and date above.
                ch.CheckForm(dbo, EnumFormType.仓店调拨收货单, dbobj);

                // The flags read here are sure (send side posted), getchk_sure (receive audited)
                // and get_sure (receive posted). They decide which transitions are allowed.
                DbObject form_state = da.check_status(dbo, id);
                switch (type)
                {
                    // Receive audit needs sure above 0 and both getchk_sure and get_sure at 0.
                    case 1://收货审核
                        if (form_state.GetInt32("sure") == 0)
                        {
                            throw new ResultException("单据未登帐，不允许收货审核！");
                        }
                        if (form_state.GetInt32("getchk_sure") > 0)
                        {
                            throw new ResultException("单据已审核！");
                        }
                        if (form_state.GetInt32("get_sure") > 0)
                        {
                            throw new ResultException("单据已登帐！");
                        }
                        BLFormSureDomain bldomain = new BLFormSureDomain(self.Params, dbo);
                        bldomain.ChkSureMoveGet(EnumFormSureType.调拨收货审核, id, date, comment);

                        break;
                    // Undoing the receive audit needs getchk_sure above 0 and get_sure at 0.
                    case 2: //反收货审核
                        if (form_state.GetInt32("getchk_sure") == 0)
                        {
                            throw new ResultException("单据未审核！");
                        }
                        if (form_state.GetInt32("get_sure") > 0)
                        {
                            throw new ResultException("单据已登帐！");
                        }
                        BLFormSureDomain bldomain1 = new BLFormSureDomain(self.Params, dbo);
                        bldomain1.ChkSureMoveGet(EnumFormSureType.调拨反收货审核, id, date, comment);
                        break;
                    // Receive posting needs get_sure at 0 and getchk_sure above 0. These two
                    // checks raise errors through self.ThrowException, not ResultException.
                    case 3://收货登帐
                        if (form_state.GetInt32("get_sure") > 0)
                        {
                            self.ThrowException("单据已登帐！");
                        }
                        if (form_state.GetInt32("getchk_sure") == 0)
                        {
                            self.ThrowException("单据已反审核！");
                        }
                        BLFormSureDomain bldomain2 = new BLFormSureDomain(self.Params, dbo);
                        bldomain2.ChkSureMoveGet(EnumFormSureType.调拨收货登帐, id, date, comment);
                        break;
                    // Undoing the receive posting needs only get_sure above 0.
                    case 4://反收货登帐
                        if (form_state.GetInt32("get_sure") == 0)
                        {
                            self.ThrowException("单据已反登帐！");

                        }
                        BLFormSureDomain bldomain3 = new BLFormSureDomain(self.Params, dbo);
                        bldomain3.ChkSureMoveGet(EnumFormSureType.调拨反收货登帐, id, date, comment);

                        break;
                }

                // A type outside 1 to 4 skips every branch and only commits the transaction.
                dbo.Commit();
            }
        }
        /// <summary>
        /// Deletes several bills at once, with their barcode boxes, and hands plan quantities back
        /// for those linked to a plan.
        /// </summary>
        [ApiAttr("business.move.batch.item.del", "批量删除仓店调拨单")]
        public void BatchDel()
        {
            using (DbBase dbo = self.GetDbBase())
            {
                // The "id" request value is a JSON array of objects, each with an "id" field.
                DbArray array = JsonHelper.JsonToDbArray(self.Get("id").Value);
                // The id values are joined with ',' as the separator, which lets them be placed
                // between quotes in an IN list.
                string ids = sfStringHelper.GetArrayJoinStr(array, "id","','");
                self.CheckStringParams("单据编号", ids, true, 301);
                DAMove pp = new DAMove();

                //检查每张单据状态，并获取计划信息
                BLFormCheckPublic blPublic = new BLFormCheckPublic(self.Params);
                DbArray plans = new DbArray();
                // Every bill is state-checked and its plan link read before the transaction, so
                // the loop ends at the first bill the check rejects, before anything is deleted.
                foreach (DbObject o in array)
                {
                    blPublic.CheckBillStates(dbo, o.GetString("id"));
                    DbObject o_plan = pp.GetMovePlanInfo(dbo, o.GetString("id"));
                    if (o_plan != null) plans.Add(o_plan);
                }

                dbo.BeginTransaction();

                // All bills are deleted in one call using the joined id string.
                pp.batchdel(dbo, ids, (int)EnumFormType.移仓发货通知单);

                //条码箱删除
                BLFormTmBoxPublic tm = new BLFormTmBoxPublic();
                // Barcode boxes are deleted in one call with the same joined ids.
                tm.BatchDel(dbo, ids);

                //计划单退回数量
                if (plans.Count > 0 && self.SystemParams.GetBoolean("P1007005"))
                {
                    // OvSureMove is called once for each captured plan link, and only when
                    // P1007005 is on.
                    DSMovePlan p = new DSMovePlan(self.Params);
                    foreach (DbObject o_plan in plans) p.OvSureMove(dbo, o_plan.GetString("cz_id"));
                }
                
                // The bill, box and plan updates for the whole batch are committed together.
                dbo.Commit();
            }
        }
    }  
}
