/*
 * Serves the screens that build a cross-region transfer shipment by referencing a transfer notice.
 * It supplies the lookup grid's field layout, a paged query of notices, and two ways of turning
 * one notice into a new shipment order. Both creation paths take a fresh id and pass it, with the
 * notice id, to BLFromRefPubilc.MoveSellRefMovePlan inside a transaction. They then copy the
 * notice's shipping record into u_logistics, using that id as its code. PlanTaskToMsell checks the
 * notice's state first and quietly returns when the notice is not eligible. Ref_Add can instead
 * queue a scheduled job when filter_schedule_run is set.
 */
using System;
using System.Text;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess.fields;
using Cloud.Public.Exceptions;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.refbill;

using BRARINO.Move.DataAccess;

namespace BRARINO.Move.BusinessLogic
{
    [ApiAttr("跨区调拨发货单参照单据数据处理")]
    public class BLMoveSellref : BaseBusiness
    {
        [ApiAttr("business.msellrz.msellfields.ref", "参照界面查询跨区调拨通知单字段")]
        public CloudDataEntity GetMSellFields()
        {
            DAFieldsRefbill DAMSellFields = new DAFieldsRefbill();
            DAMemTableFields DAMemTableFields = new DAMemTableFields();

            CloudDataEntity result = new CloudDataEntity(); //构建要返回的数据
            // Row data and column definitions come from two different data-access objects, and no
            // database connection is opened here.
            result.Data = JsonHelper.ModelToJson(DAMSellFields.GetMSellFromMovePlan());
            result.Fields = DAMemTableFields.GetRefMSellFromMovePlanFields();

            return result;
        }

        [ApiAttr("business.msellrz.mselldata.ref", "参照界面查询跨区调拨通知")]
        public CloudDataEntity QueryMSell()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAMoveSellref DAMSellRz = new DAMoveSellref();
                DbPageTable pgt = new DbPageTable();
                // The page number is read from the request's pageindex parameter. The object
                // returned by QueryMovePlan replaces pgt, so the data and the total record count
                // are read from what the query hands back.
                pgt.PageIndex = self.Get("pageindex").ToInt32();
                pgt = DAMSellRz.QueryMovePlan(db, pgt, self.Params);
                result.Data = pgt.ToJson();
                result.RecordCount = pgt.RecordCount;
            }
            return result;
        }

        [ApiAttr("business.moverz.plan.tomsell.task", "批量登帐预约生成跨区发货单")]
        public void PlanTaskToMsell()
        {
            // The notice id is read from the request as a DbObject rather than through self.Get as
            // in Ref_Add.
            DbObject conditionSql = self.GetDbObject;
            string movePlanid = conditionSql.GetString("id");

            using (DbBase db = self.GetDbBase())
            {
                DAMoveSellref DAMSellRz = new DAMoveSellref();

                DbObject sell = DAMSellRz.GetMovePlan(db, movePlanid);
                // A missing notice, an unconfirmed one (sure equal to 0) or one with ov_sure set
                // ends the call without an error or any write.
                if (sell.IsEmpty()) return;

                if (sell.GetInt32("sure") == 0) return;
                if (sell.GetBoolean("ov_sure")) return;

                // If a shipment already exists for this notice, nothing is created, so running the
                // task again does not produce a duplicate order.
                if (DAMSellRz.existMsell(db, movePlanid)) return;


                string newId = self.NewId;
                // The builder receives self, so setting filter_ref_sub in Params here changes how
                // it builds the order. Ref_Add's direct path does not set it.
                self.Params.Set("filter_ref_sub", "True", CloudDataType.String);

                // The order and the notice's shipping details are written inside one
                // transaction, as in Ref_Add.
                db.BeginTransaction();
                BLFromRefPubilc BL = new BLFromRefPubilc();
                BL.MoveSellRefMovePlan(db, newId, movePlanid, self);
                DbObject sell_logistic = DAMSellRz.GetLogistics(db, movePlanid);
                if (sell_logistic.Count > 0)
                {
                    // The fetched shipping row is reused as the insert record. Only id, code, the
                    // two timestamps and the creator are overwritten, and every other column is
                    // copied unchanged.
                    sell_logistic["id"] = self.NewId;
                    sell_logistic["code"] = newId;
                    sell_logistic["dtime"] = sell_logistic["create_time"] = self.GetDate;
                    sell_logistic["create_user"] = self.UserName;
                    db.Insert("u_logistics", sell_logistic);
                }
                db.Commit();
            }
        }

        [ApiAttr("business.msellrz.tztomove.ref", "参照跨区调拨通知生成调拨发货")]
        public CloudDataEntity Ref_Add()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAMoveSellref DAMSellRz = new DAMoveSellref();

                string forid = self.Get("id").Value;

                // The id is checked as a required string before either branch uses it.
                self.CheckStringParams("单据编号", forid, true, 301);
                bool schedule_run = self.Get("filter_schedule_run").AsBoolean;
                // In schedule mode nothing is created now. Job 1022002001 is queued with the
                // notice id and filter_ref_sub, and the notice is read only to put its code into
                // the job title.
                if (schedule_run)
                {                    
                    DbObject req_params = new DbObject();
                    req_params.Add("id",forid);
                    req_params.Add("filter_ref_sub",true);

                    var sell = DAMSellRz.GetMovePlan(db, forid);
                    ScheduleTransHelper sth = new ScheduleTransHelper(db, self.Params);
                    sth.Add_s_queue(1022002001, string.Format("[{0}]生跨区调拨发货单", sell.GetString("code")), req_params);
                    // The returned result carries no data in this branch.
                    return result;
                }

                // The new order id is taken before the transaction so it can be passed to the
                // builder and later used as code for the shipping record and in the final item
                // query.
                string newId = self.NewId;
                db.BeginTransaction();
                BLFromRefPubilc BL = new BLFromRefPubilc();
                BL.MoveSellRefMovePlan(db, newId, forid,self);

                // Shipping details are written in the same transaction, so the shipment order is
                // saved with them or not at all.
                var sell_logistic = DAMSellRz.GetLogistics(db, forid);
                if (sell_logistic.Count > 0)
                {
                    // Unlike PlanTaskToMsell, this path lists each shipping column explicitly. Any
                    // column not named here is not copied to the new record.
                    db.Insert("u_logistics", new
                    {
                        id = self.NewId,
                        code = newId,
                        dtime = self.GetDate,
                        exp_name = sell_logistic.GetValue("exp_name"),
                        exp_number = sell_logistic.GetString("exp_number"),
                        set_company = sell_logistic.GetValue("set_company"),
                        set_name = sell_logistic.GetValue("set_name"),
                        set_province = sell_logistic.GetString("set_province"),
                        set_phone = sell_logistic.GetString("set_phone"),
                        set_mobile = sell_logistic.GetValue("set_mobile"),
                        set_address = sell_logistic.GetString("set_address"),
                        get_company = sell_logistic.GetValue("get_company"),
                        get_name = sell_logistic.GetString("get_name"),
                        get_province = sell_logistic.GetString("get_province"),
                        get_phone = sell_logistic.GetString("get_phone"),
                        get_mobile = sell_logistic.GetValue("get_mobile"),
                        get_address = sell_logistic.GetString("get_address"),
                        exp_nums = sell_logistic.GetValue("exp_nums"),
                        exp_cartons = sell_logistic.GetValue("exp_cartons"),
                        exp_weight = sell_logistic.GetValue("exp_weight"),
                        exp_weight_sure = sell_logistic.GetValue("exp_weight_sure"),
                        exp_extra = sell_logistic.GetValue("exp_extra"),
                        exp_discount = sell_logistic.GetValue("exp_discount"),
                        exp_s_price = sell_logistic.GetValue("exp_s_price"),
                        exp_fkfs = sell_logistic.GetValue("exp_fkfs"),
                        exp_y_price = sell_logistic.GetValue("exp_y_price"),
                        exp_capacity = sell_logistic.GetValue("exp_capacity"),
                        comment = sell_logistic.GetValue("comment"),
                        create_time = self.GetDate,
                        create_user = self.UserName
                    });
                }
                db.Commit();

                // After commit, the new order's items are read by newId and returned as JSON to
                // the caller.
                result.Data = JsonHelper.ModelToJson(DAMSellRz.GetMoveItem(db, newId));
            }
            return result;
        }
    }
}
