/*
 * Backs the box-by-box receiving screen for transfer shipments. It serves the query column list
 * and paged document search, records received quantities on box lines, and loads and confirms
 * boxes. It also runs the receipt check and confirmation, creates a return discrepancy document
 * when received quantities differ, and clears a box. Each endpoint reads request values through
 * self, opens its own DbBase in a using block and works through a fresh DAMoveBoxGet. Receiving
 * steps first pass check_box_get, which rejects documents that are missing, not posted or already
 * received. The discrepancy steps pass check_get_sure instead.
 */
using Cloud.DataService.BusinessLogic;
using Cloud.Public;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.BusinessLogic.system;
using Cloud.Public.DataAccess.system;
using Cloud.Public.Entity;
using BRARINO.Quota.DataAccess;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace BRARINO.Quota.BusinessLogic
{
    [ApiAttr("配发管理-调拨发货-按箱收货-业务")]
    public class BLMoveBoxGet : BaseBusiness
    {
        /// <summary>
        /// Returns the fixed column definitions from getqfields, serialized as JSON, so the client
        /// can build its query grid.
        /// </summary>
        [ApiAttr("business.moveboxget.query.fields.get", "获取查询界面字段列表")]
        public CloudDataEntity GetQueryFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            result.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(getqfields());
            return result;
        }

        /// <summary>
        /// The page index comes from the "pageindex" request value, and all request parameters go
        /// to PageQuery as filters. The JSON page and the total record count are returned together
        /// so the client can size its pager.
        /// </summary>
        [ApiAttr("business.moveboxget.data.page.get", "分页查询收货单据")]
        public CloudDataEntity QueryData()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DbPageTable dt = new DbPageTable();
                DAMoveBoxGet da = new DAMoveBoxGet();
                dt.PageIndex = self.Get("pageindex").ToInt32();
                dt = da.PageQuery(db, dt, self.Params);
                result.Data = dt.ToJson();
                result.RecordCount = dt.RecordCount;
            }
            return result;
        }

        /// <summary>
        /// Overwrites the received quantity of one box line with the request's "nums" value rather
        /// than adding to it. The line is identified by the request's "id". Both cz_id and box_id
        /// must be non-empty, and the document loaded by cz_id and form_type must be approved (sure
        /// nonzero) and not yet receipt-checked (getchk_sure zero). When system parameter P1002024
        /// is false, nothing is written and no error is raised.
        /// </summary>
        [ApiAttr("business.moveboxget.sub.getnums.edit", "手工修改收货数量-不支持多人操作")]
        public void EditGetNums()
        {
            string id = self.Get("cz_id").Value;
            int form_type = self.Get("form_type").AsInt32;
            self.CheckStringParams("单据编号", id, true, 301);
            string box_id = self.Get("box_id").AsString;
            self.CheckStringParams("装箱单号", box_id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DbObject data = self.GetDbObject;
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject dt = da.getItem(db, id, form_type);
                // A sure value of 0 means the document is not approved, so receiving cannot start
                // on it.
                if (dt.GetInt32("sure") == 0){
                    throw new ResultException("单据没有审核，不允许此操作！");
                }
                // Any positive getchk_sure means receipt is already done, which freezes the
                // quantities.
                if (dt.GetInt32("getchk_sure") >0){
                    throw new ResultException("单据已收货，不允许此操作！");
                }
                bool param = this.self.SystemParams.GetBoolean("P1002024");
                if (param)
                {
                    db.BeginTransaction();
                    da.updateSub(db, new {
                        get_nums = data.GetInt32("nums")
                    },new {
                        id = data.GetString("id"),
                    });
                    db.Commit();
                }
            }
        }

        /// <summary>
        /// Adds a scanned quantity to the received count of a box line and returns the new total.
        /// The same cz_id, box_id, approval and not-yet-received checks as EditGetNums apply first.
        /// Tag in the result tells the client what happened: 0 means an existing line was updated
        /// and Data holds {nums: total}, while 1 means a new line was added and Data holds that new
        /// row.
        /// </summary>
        [ApiAttr("business.moveboxget.sub.getnums.add", "扫描录入收货数量-支持多人")]
        public CloudDataEntity InputGetNums()
        {
            CloudDataEntity result = new CloudDataEntity();
            string id = self.Get("cz_id").Value;
            int form_type = self.Get("form_type").AsInt32;
            self.CheckStringParams("单据编号", id, true, 301);
            string box_id = self.Get("box_id").AsString;
            self.CheckStringParams("装箱单号", box_id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DbObject data = self.GetDbObject;
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject dt = da.getItem(db, id, form_type);
                if (dt.GetInt32("sure") == 0){
                    throw new ResultException("单据没有审核，不允许此操作！");
                }
                if (dt.GetInt32("getchk_sure") >0){
                    throw new ResultException("单据已收货，不允许此操作！");
                }
                bool param = this.self.SystemParams.GetBoolean("P1002024");
                // 读数与写回在同一事务内，明细行加锁，多人同时扫描依次累加
                db.BeginTransaction();
                // With P1002024 false, only items already packed in the box can be received, and
                // the running total may not exceed the packed count.
                if (!param)
                {
                    DbObject sub = da.getBoxSub(db, box_id, data.GetString("clothing_id"));
                    // The scan adds to what is already recorded, and a negative scan subtracts.
                    // Example: packed 6, received 3, scan 2 gives 5, which is accepted; scan 4
                    // gives 7, which is rejected below; scan -4 gives -1, which is rejected here.
                    int n = data.GetInt32("nums") + sub.GetInt32("get_nums");
                    if (n < 0)
                    {
                        throw new ResultException("收货数量不允许小于【0】！");
                    }
                    if (sub.IsEmpty()){
                        // The error shows the request's "sellbox" value so the operator can see
                        // which box was scanned.
                        throw new ResultException(string.Format("商品条码在明细中不存在，箱号【{0}】！", this.self.Get("sellbox").Value));
                    }
                    if (n > sub.GetInt32("nums")){
                        throw new ResultException(string.Format("超出当前箱装箱数量，装箱数量【{0}】已收货【{1}】本次扫描【{2}】！", sub.GetInt32("nums"), sub.GetInt32("get_nums"), data.GetInt32("nums")));
                    }
                    da.updateSub(db, new
                    {
                        get_nums = n
                    }, new {
                        id=sub.GetString("id")
                    });
                    db.Commit();
                    result.Tag = 0;
                    result.Data = JsonHelper.ModelToJson<DbObject>(new DbObject("nums", n));
                }
                else
                {
                    DbObject clo = da.getBoxSub(db, box_id, data.GetString("clothing_id"));
                    int n2 = data.GetInt32("nums") + clo.GetInt32("get_nums");
                    if (n2 < 0)
                    {
                        throw new ResultException("收货数量不允许小于【0】！");
                    }
                    // An item with no line in this box gets a new line with packed count 0 and the
                    // scanned total as received. This is what later shows up as surplus.
                    if (clo.IsEmpty())
                    {
                        var a = new
                        {
                            id = this.self.NewId,
                            box_id,
                            clothing_id=data.GetString("clothing_id"),
                            nums =0,
                            get_nums=n2,
                        };
                        da.addSubClothing(db, a);
                        db.Commit();
                        result.Tag = 1;
                        result.Data = JsonHelper.ModelToJson<DbObject>(da.getNewClothingItem(db, a));
                    }
                    else
                    {
                        da.updateSub(db, new {
                            get_nums=n2
                        }, new {
                            id=clo.GetString("id")
                        });
                        db.Commit();
                        result.Tag = 0;
                        result.Data = JsonHelper.ModelToJson<DbObject>(new DbObject("nums", n2));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the whole current box in one step through updateGetSub2, recording the current
        /// user name. It runs only after check_box_get passes for the document given by "code".
        /// Only the box id is checked for being non-empty here.
        /// </summary>
        [ApiAttr("business.moveboxget.subbox.nums.get", "读入当前箱")]
        public void GetBoxNums()
        {
            string id = self.Get("box_id").Value;
            string code = self.Get("code").Value;
            self.CheckStringParams("装箱单号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_box_get(db, code, id);
                DAMoveBoxGet da = new DAMoveBoxGet();
                db.BeginTransaction();
                da.updateGetSub2(db, id, self.UserName);
                db.Commit();

            }
        }

        /// <summary>
        /// Marks one box as confirmed. The box must exist and must not already be confirmed. Its
        /// owning document, taken from the box's cz_id, must also pass check_box_get. The box's
        /// confirmation flag, status text, date and user are then stamped.
        /// </summary>
        [ApiAttr("business.selboxget.item.getsure.set", "确认当前箱状态")]
        public void GetSureBox()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("装箱单号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject box = da.getBoxItem(db, id);
                if (box.IsEmpty()){
                    throw new ResultException("装箱单不存在，不允许此操作！");
                }
                if (box.GetBoolean("get_sure")){
                    throw new ResultException("装箱单已确认，不允许此操作！");
                }
                string chid = box.GetString("cz_id");
                check_box_get(db, chid, "");

                da.editBoxItem(db, new
                {
                    get_sure = 1,
                    get_sure_name = "已确认",
                    get_sure_date = self.GetDate,
                    get_sure_user = self.UserName
                }, id);
            }
        }

        /// <summary>
        /// Loads every box of the document given by "code" through updateGetSub3, after the same
        /// document guard. Unlike GetBoxNums, no transaction is opened here.
        /// </summary>
        [ApiAttr("business.moveboxget.subbox.all.get", "读入所有箱明细")]
        public void GetBoxALLnums()
        {
            string id = self.Get("box_id").Value;
            string code = self.Get("code").Value;
            self.CheckStringParams("装箱单号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_box_get(db, code, id);
                DAMoveBoxGet da = new DAMoveBoxGet();
                da.updateGetSub3(db, code);
            }
        }

        /// <summary>
        /// Pre-check run before receipt confirmation. It returns an empty result and only signals
        /// problems through exceptions or raised messages. The unconfirmed-box rule applies only
        /// when system parameter P1002038 is true and the document actually has boxes.
        /// </summary>
        [ApiAttr("business.moveboxget.box.chksure.get", "收货检查")]
        public CloudDataEntity GetChkSure()
        {
            CloudDataEntity result = new CloudDataEntity();
            string code = self.Get("id").Value;
            self.CheckStringParams("单据编号", code, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_box_get(db, code, "");
                DAMoveBoxGet da = new DAMoveBoxGet();
                if (this.self.SystemParams.GetBoolean("P1002038"))
                {
                    if (da.existsSellTMBox(db, code))//是否有设置箱
                    {
                        if (da.existsSellTMBoxNoSure(db, code))//箱是否都确认
                        {
                            this.self.ShowRaiseMessage("参数控制，存在未确认的箱，不允许收货！");
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Confirms receipt of the whole document after check_box_get passes. The work is handed to
        /// DSMove.GetSure with the request's date and comment. DSMove is built from the full
        /// request parameter set.
        /// </summary>
        [ApiAttr("business.moveboxget.box.sure.get", "收货确认")]
        public void GetSure()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("单据编号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_box_get(db, id, "");
                DSMove ds = new DSMove(self.Params);
                ds.GetSure(db, id, self.Get("date").AsDateTime, self.Get("comment").AsString);
            }
        }

        /// <summary>
        /// Builds one return discrepancy document from the differences between shipped and received
        /// quantities on a shipment. check_get_sure requires the shipment to be posted and
        /// received, with no earlier discrepancy document. The differences go into a temporary
        /// table; if it holds none, the call stops before writing anything. The new document's code
        /// is returned in Data.
        /// </summary>
        [ApiAttr("business.moveboxget.sell.cynums.add", "按收货数量生成退货发差异单")]
        public CloudDataEntity SellgetIntoCySub()
        {
            CloudDataEntity result = new CloudDataEntity();
            string id = self.Get("id").Value;
            self.CheckStringParams("发货单号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_get_sure(db, id);
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject item = da.getSellItem(db, id);
                string tmp = da.InsertcyTemptable(db, id);
                if (!da.existsCy(db,tmp))
                {
                    throw new ResultException("不存在差异明细，不用生成差异单据！");
                }
                DASystemFormBill dc = new DASystemFormBill();
                string nid = self.NewId;
                // The document number is taken before the transaction opens. Both code and bill
                // reuse it.
                string code = dc.GetID(db, EnumFormType.Outindentset2, self.UserId, nid);
                
                db.BeginTransaction();
                // The header links back to the source shipment through cz_id and cz_code. It
                // starts unapproved and not in effect, and its confirmation date copies the
                // shipment's receipt date.
                var a = new
                    {
                        id = nid,
                        sure = 0,
                        code = code,
                        bill = code,
                        type_id= "发收差异",
                        rettype = -1,
                        cz_id = id,
                        cz_code=item.GetString("code"),
                        merchant_id = item.GetString("merchant_id"),
                        depot_id = item.GetString("depot_id"),
                        setdepot_id = item.GetString("setdepot_id"),
                        setmerchant_id = item.GetString("setmerchant_id"),
                        date = self.GetDate,
                        sure_date = item.GetValue("getsure_date"),
                        order_date = self.GetDate,
                        comment=string.Format("发货单[{0}]收货差异处理",item.GetString("code")),
                        iseffect=0,
                        fsliucheng=0,
                        billsourc=0, //用户录入
                        cr_date = self.GetDate,
                        cr_user = self.UserId,
                        cr_name=self.UserName,
                    };
                this.self.TableInsert(db, "u_outindentset", a);
                // Style, line and box-link rows are copied from the temporary difference table and
                // the source shipment under the new header id, all within the same transaction as
                // the header insert.
                da.insertOutsetStyle(db, tmp, a.id);
                da.insertOutsetSub(db, tmp, a.id);
                da.insertOutsetBox(db, a.id, id);
                DbArray box = da.getcyboxList(db,id);
                // Each source box with differences becomes a new box of btype 7 on the discrepancy
                // document. Its total is the box's difference count (cy_znums), and its lines are
                // copied from the source box id into the new box id.
                foreach (DbObject s in box)
                {
                    string bid = this.self.NewId;
                    da.addBox(db, new
                        {
                            id = bid,
                            del = 0,
                            code = "TB"+self.NewId,
                            cz_code = a.code,
                            cz_id = a.id,
                            sellbox = s.GetString("sellbox"),
                            btype = 7,
                            depot_id = s.GetString("depot_id"),
                            znums = s.GetInt32("cy_znums"),
                            get_nums = 0,
                            get_sure =0,
                            cr_date = self.GetDate,
                            cr_user = self.UserName,
                        });
                    da.insertBoxsub(db, s.GetString("id"), bid);
                }
                // The commit comes before the summary and price refresh, so those steps run
                // outside this transaction on the already saved document.
                db.Commit();

                BLRefreshSummary s2 = new BLRefreshSummary();
                s2.RefreshOutindentset(db, a.id);
                
                // The refresh object is built from the request parameters, so "type" and
                // "tmbox_id" must be set first for it to see this document as a discrepancy tied
                // to the source shipment.
                this.self.Params.Set("type", "差异", CloudDataType.String);
                this.self.Params.Set("tmbox_id", id, CloudDataType.String);
                BLStylePriceRefreshPublic refresh = new BLStylePriceRefreshPublic(this.self.Params);
                refresh.RefreshPricePublic(db, a.id, 1000001);

                result.Data = a.code;
            }
            return result;
        }

        /// <summary>
        /// Same flow as SellgetIntoCySub, but for a merged shipment. The header comes from
        /// getSellJhItem and the difference table from InsertcyTemptable2. Here the summary refresh
        /// runs inside the transaction before the commit, and no price refresh follows.
        /// </summary>
        [ApiAttr("business.moveboxget.selljh.cynums.add", "按合并发货单生成退货发差异单")]
        public CloudDataEntity SellJhgetIntoCySub()
        {
            CloudDataEntity result = new CloudDataEntity();
            string id = self.Get("id").Value;
            self.CheckStringParams("发货单号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                check_get_sure(db, id);
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject item = da.getSellJhItem(db, id);
                string tmp = da.InsertcyTemptable2(db, id);
                if (!da.existsCy(db, tmp))
                {
                    throw new ResultException("不存在差异明细，不用生成差异单据！");
                }
                DASystemFormBill dc = new DASystemFormBill();
                string nid = self.NewId;
                string code = dc.GetID(db, EnumFormType.Outindentset2, self.UserId, nid);

                db.BeginTransaction();
                var a = new
                {
                    id = nid,
                    sure = 0,
                    code = code,
                    bill = code,
                    type_id = "发收差异",
                    rettype = -1,
                    cz_id = id,
                    cz_code = item.GetString("code"),
                    merchant_id = item.GetString("merchant_id"),
                    depot_id = item.GetString("depot_id"),
                    setdepot_id = item.GetString("setdepot_id"),
                    setmerchant_id = item.GetString("setmerchant_id"),
                    date = self.GetDate,
                    sure_date = item.GetValue("getsure_date"),
                    order_date = self.GetDate,
                    comment = string.Format("合并发货单[{0}]收货差异处理", item.GetString("code")),
                    iseffect = 0,
                    fsliucheng = 0,
                    billsourc = 0, //用户录入
                    cr_date = self.GetDate,
                    cr_user = self.UserId,
                    cr_name = self.UserName,
                };
                this.self.TableInsert(db, "u_outindentset", a);
                da.insertOutsetStyle(db, tmp, a.id);
                da.insertOutsetSub(db, tmp, a.id);
                da.insertOutsetBox(db, a.id, id);
                DbArray box = da.getcyboxList(db, id);
                foreach (DbObject s in box)
                {
                    string bid = this.self.NewId;
                    da.addBox(db, new
                    {
                        id = bid,
                        del = 0,
                        code = "TB" + self.NewId,
                        cz_code = a.code,
                        cz_id = a.id,
                        sellbox = s.GetString("sellbox"),
                        btype = 7,
                        depot_id = s.GetString("depot_id"),
                        znums = s.GetInt32("cy_znums"),
                        get_nums = 0,
                        get_sure = 0,
                        cr_date = self.GetDate,
                        cr_user = self.UserName,
                    });
                    da.insertBoxsub(db, s.GetString("id"), bid);
                }

                BLRefreshSummary s2 = new BLRefreshSummary();
                s2.RefreshOutindentset(db, a.id);
                result.Data = a.code;

                db.Commit();
            }
            return result;
        }

        /// <summary>
        /// Clears all received lines of a box and puts its confirmation back to the unconfirmed
        /// state, with null date and user. The box must exist. The shipment that owns it must not
        /// be receipt-checked: d_type 0 is looked up as a regular shipment and d_type 10 as a
        /// merged shipment.
        /// </summary>
        [ApiAttr("business.moveboxget.boxsub.clear", "清空箱明细")]
        public void BoxSubClear()
        {
            string id = self.Get("id").Value;
            using (DbBase db = self.GetDbBase())
            {
                DAMoveBoxGet da = new DAMoveBoxGet();
                DbObject box = da.getBoxItem(db, id);
                if (box.IsEmpty())
                {
                    this.self.ShowRaiseMessage("装箱单不存在，不允许此操作！");
                }
                if (box.GetInt32("d_type") == 0)
                {
                    DbObject item = da.getSellItem(db, box.GetString("cz_id"));
                    if (item.GetInt32("getchk_sure") > 0)
                    {
                        this.self.ShowRaiseMessage("发货单已审核，不允许此操作！");
                    }
                }
                if (box.GetInt32("d_type") == 10)
                {
                    DbObject item = da.getSellJhItem(db, box.GetString("cz_id"));
                    if (item.GetInt32("getchk_sure") > 0)
                    {
                        this.self.ShowRaiseMessage("合并发货单已审核，不允许此操作！");
                    }
                }
                da.BoxSubClear(db, id);
                // The confirmation date and user are written as DBNull so the columns become
                // database NULL rather than a default value.
                var a = new
                    {
                        get_sure = 0,
                        get_sure_name = "未确认",
                        get_sure_date = System.DBNull.Value,
                        get_sure_user = System.DBNull.Value
                    };
                da.editBoxItem(db,a, id);
            }
                       
        }

        #region 私有方法
        /// <summary>
        /// 获取查询界面列表
        /// </summary>
        private List<CloudFieldEntity> getqfields()
        {
            // Each entry gives a field number, column name, caption, display width, a group label
            // and a summary marker. The quantity and amount columns carry "SUM". The same field
            // number is reused for the ship-from and receive-to location columns.
            List<CloudFieldEntity> lstQFields = new List<CloudFieldEntity>();
            lstQFields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(  100001,	"code",	        "单据编号",	165,	"单据",		"",				true,	false,	0),
                        new CloudFieldEntity(  100003,	"set_date",	    "发货日期",	 80,        "明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100004,	"setdepotid",	    "发货地",	 77,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100005,	"setdepot_name",    "发货地名称", 99,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100004,	"depotid",	    "收货地",	 77,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100005,	"depot_name",	    "收货地名称", 99,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100008,	"znums",	        "调拨数量",	 77,	"明细",		"SUM",			true,	false,	0),
                        new CloudFieldEntity(  100019,	"z_box_nums",	    "总箱数",	 77,	"明细",		"SUM",			true,	false,	0),
                        new CloudFieldEntity(  100019,	"fcfs_nums",	    "装箱数量",	 77,	"明细",		"SUM",			true,	false,	0),
                        new CloudFieldEntity(  100009,	"xpsums",	    "现价金额",	 77,	"明细",		"SUM",			true,	false,	0),
                        new CloudFieldEntity(  100901,	"salestype",	    "销售类型",	 75,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100010,	"cr_name",	    "制单人",	 80,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100011,	"cr_date",	    "制单时间",	 140,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100012,	"sure_name",	    "发货人",	 80,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100013,	"sure_date",	    "发货时间",	 140,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100014,	"getsure_name",	    "收货人",	 80,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100015,	"getsure_date",	    "收货时间",	 140,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100016,	"cz_code",	    "参照单号",	 165,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100017,	"bill",	    "自编单号",	 165,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100018,	"comment",	    "单据备注",	 277,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  101900,	"wms_name",    	"PDA状态",	 75,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100033,	"exp_name",    	 "物流公司",	 100,	"明细",		"",				true,	false,	0),
                        new CloudFieldEntity(  100034,	"exp_number",    	 "物流单号",	 170,	"明细",		"",				true,	false,	0)
            });

            return lstQFields;
        }

        /// <summary>
        /// 检查单据是否允许收货
        /// <para>记录不存在</para>
        /// <para>单据审核</para>
        /// <para>是否已收货</para>
        /// </summary>
        private void check_box_get(Cloud.Public.DbBase db, string form_id, string box_id)
        {
            // Shared guard for the receiving endpoints. The document is looked up by id alone
            // through getItem2, and three cases raise: it does not exist, it has sure 0, or it has
            // getchk_sure above 0.
            DAMoveBoxGet da = new DAMoveBoxGet();
            DbObject o = da.getItem2(db, form_id);
            if (o.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (o.GetInt32("sure") == 0)//审核
            {
                throw new ResultException("单据没有登帐，不允许此操作！");
            }
            if (o.GetInt32("getchk_sure") > 0)
            {
                throw new ResultException("单据已收货，不允许此操作！");
            }
        }

        private void check_get_sure(Cloud.Public.DbBase db,  string form_id)
        {
            // Guard for the discrepancy endpoints. The document must exist, be posted (sure
            // nonzero) and be received (get_sure nonzero). getOutindentcy must also find no
            // existing discrepancy document, so each shipment gets at most one.
            DAMoveBoxGet da = new DAMoveBoxGet();
            DbObject o = da.getItem2(db, form_id);
            if (o.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (o.GetInt32("sure") == 0)//审核
            {
                throw new ResultException("单据没有登帐，不允许此操作！");
            }
            if (o.GetInt32("get_sure") == 0)
            {
                throw new ResultException("单据没有收货，不允许此操作！");
            }
            DbObject cho = da.getOutindentcy(db, form_id);
            if (!cho.IsEmpty())
            {
                throw new ResultException("已经生成过退货发货差异单据，不允许此操作！");
            }
        }

        #endregion
    }
}
