/*
 * Turns transfer notices into warehouse/shop transfer shipping documents. GetMoveFields and
 * QueryMove serve the reference screen with the field list and a page of notices. Ref_Add either
 * creates the shipping document at once or, when filter_schedule_run is set, only queues a
 * background entry holding the notice id and filter_ref_sub. MovePlanToMove is the background-task
 * entry that creates the document from an id after checking the notice's state. Both creating
 * paths call BLFromRefPubilc.MoveRefMovePlan with a fresh id and then copy the notice's logistics
 * record to the new document inside one transaction.
 */
namespace BRARINO.Move.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.BusinessLogic.refbill;
    using Cloud.Public.DataAccess.fields;
    using Cloud.Public.Entity;
    using BRARINO.Move.DataAccess;
    using System.Collections.Generic;
    using System.Data;

    [ApiAttr("仓店调拨发货单参照单据数据处理")]
    public class BLMoveref : BaseBusiness
    {
        [ApiAttr("business.moverz.tzfields.ref", "参照界面查询仓店调拨通知单字段")]
        public CloudDataEntity GetMoveFields()
        {
            DAFieldsRefbill bill = new DAFieldsRefbill();
            DAMemTableFields fields = new DAMemTableFields();
            // Combines the reference field list from the notice data layer with the grid column
            // definitions from DAMemTableFields.
            return new CloudDataEntity { Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(bill.GetMoveFromMovePlan()), Fields = fields.GetRefMoveFromMovePlanFields() };
        }

        [ApiAttr("business.moverz.tzdata.ref", "参照界面查询仓店调拨通知")]
        public CloudDataEntity QueryMove()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = base.self.GetDbBase())
            {
                DAMoveref dal = new DAMoveref();
                // Only the page index comes from the request here. QueryMovePlan receives the
                // whole Params collection for its filters, and the total count it reports is
                // copied into RecordCount.
                DbPageTable page = new DbPageTable {
                    PageIndex = base.self.Get("pageindex").ToInt32()
                };
                page = dal.QueryMovePlan(db, page, base.self.Params);
                result.Data = page.ToJson();
                result.RecordCount = page.RecordCount;
            }
            return result;
        }

        [ApiAttr("business.moverz.plan.tomove.task", "后台预约生成调拨发货单")]
        public void MovePlanToMove()
        {
            // The notice id is read from the request's DbObject rather than through Get("id"), and
            // this path does not call CheckStringParams on it.
            DbObject getDbObject = base.self.GetDbObject;
            string str = getDbObject.GetString("id");
            using (DbBase db = base.self.GetDbBase())
            {
                DAMoveref dal = new DAMoveref();
                DbObject movePlan = dal.GetMovePlan(db, str);
                // Nothing is written unless all four checks pass: the notice exists, sure is
                // nonzero, ov_sure is false, and existMove is false for this notice. Any failed
                // check returns without error or result.
                if (!movePlan.IsEmpty())
                {
                    if (movePlan.GetInt32("sure") != 0)
                    {
                        if (!movePlan.GetBoolean("ov_sure"))
                        {
                            if (!dal.existMove(db, str))
                            {
                                // The flag is set in Params before base.self is passed to
                                // MoveRefMovePlan. This matches the filter_ref_sub value that
                                // Ref_Add puts in its queued object.
                                base.self.Params.Set("filter_ref_sub", "True", CloudDataType.BoolType);
                                string id = base.self.NewId;
                                // The header, details and the notice's delivery details are
                                // written in one transaction, as Ref_Add does.
                                db.BeginTransaction();
                                new BLFromRefPubilc().MoveRefMovePlan(db, id, str, base.self);
                                // The fetched logistics object itself is reused. Its id, code,
                                // times and creator are overwritten, and every other column it
                                // holds is inserted unchanged, unlike Ref_Add, which copies a
                                // fixed list of columns.
                                DbObject logistics = dal.GetLogistics(db, str);
                                if (logistics.Count > 0)
                                {
                                    logistics["id"] = base.self.NewId;
                                    logistics["code"] = id;
                                    // The chained assignment gives dtime and create_time the same
                                    // GetDate value.
                                    logistics["dtime"] = logistics["create_time"] = base.self.GetDate;
                                    logistics["create_user"] = base.self.UserName;
                                    dal.AddLogisticeItem(db, logistics);
                                }
                                db.Commit();
                            }
                        }
                    }
                }
            }
        }

        [ApiAttr("business.moverz.tztomove.ref", "参照调拨通知生成调拨发货")]
        public CloudDataEntity Ref_Add()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = base.self.GetDbBase())
            {
                DAMoveref dal = new DAMoveref();
                string str = base.self.Get("id").Value;
                base.self.CheckStringParams("单据编号", str, true, 0x12d);
                // In scheduled mode nothing is created now and result.Data stays unset. A queue
                // entry is added under type 1022001001. Its title uses the notice code; for
                // example, code A01 gives "[A01]生成同区调拨发货单".
                if (base.self.Get("filter_schedule_run").AsBoolean)
                {
                    DbObject dbobj = new DbObject();
                    dbobj.Add("id", str);
                    dbobj.Add("filter_ref_sub", true);
                    // The notice is loaded here only to put its code into the queue title.
                    DbObject movePlan = dal.GetMovePlan(db, str);
                    ScheduleTransHelper helper = new ScheduleTransHelper(db, base.self.Params);
                    helper.Add_s_queue(1022001001, string.Format("[{0}]生成同区调拨发货单", movePlan.GetString("code")), dbobj);
                }
                else
                {
                    // This id is used as the new shipping document's id and as the code of its
                    // copied logistics record.
                    string id = base.self.NewId;
                    db.BeginTransaction();
                    new BLFromRefPubilc().MoveRefMovePlan(db, id, str, base.self);
                    // Delivery details are copied in the same transaction, so the shipping
                    // document is saved with them or not at all.
                    DbObject logistics = dal.GetLogistics(db, str);
                    // Delivery details are copied only when the notice has a logistics record. The
                    // new record is linked to the new document through code.
                    if (logistics.Count > 0)
                    {
                        // Only the listed columns are copied. id, code, dtime and the create
                        // fields get new values, and any other logistics column is left out. Some
                        // values are read with GetString and others with GetValue.
                        var item = new {
                            id = base.self.NewId,
                            code = id,
                            dtime = base.self.GetDate,
                            exp_name = logistics.GetValue("exp_name"),
                            exp_number = logistics.GetString("exp_number"),
                            set_company = logistics.GetValue("set_company"),
                            set_name = logistics.GetValue("set_name"),
                            set_province = logistics.GetString("set_province"),
                            set_phone = logistics.GetString("set_phone"),
                            set_mobile = logistics.GetValue("set_mobile"),
                            set_address = logistics.GetString("set_address"),
                            get_company = logistics.GetValue("get_company"),
                            get_name = logistics.GetString("get_name"),
                            get_province = logistics.GetString("get_province"),
                            get_phone = logistics.GetString("get_phone"),
                            get_mobile = logistics.GetValue("get_mobile"),
                            get_address = logistics.GetString("get_address"),
                            exp_nums = logistics.GetValue("exp_nums"),
                            exp_cartons = logistics.GetValue("exp_cartons"),
                            exp_weight = logistics.GetValue("exp_weight"),
                            exp_weight_sure = logistics.GetValue("exp_weight_sure"),
                            exp_extra = logistics.GetValue("exp_extra"),
                            exp_discount = logistics.GetValue("exp_discount"),
                            exp_s_price = logistics.GetValue("exp_s_price"),
                            exp_fkfs = logistics.GetValue("exp_fkfs"),
                            exp_y_price = logistics.GetValue("exp_y_price"),
                            exp_capacity = logistics.GetValue("exp_capacity"),
                            comment = logistics.GetValue("comment"),
                            create_time = base.self.GetDate,
                            create_user = base.self.UserName
                        };
                        dal.AddLogisticeItem(db, item);
                    }
                    db.Commit();
                    // After the commit, the new document is read back by its id and returned as a
                    // DataTable converted to JSON.
                    result.Data = JsonHelper.ModelToJson<DataTable>(dal.GetMoveItem(db, id));
                }
            }
            return result;
        }
    }
}
