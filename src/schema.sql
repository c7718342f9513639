-- PostgreSQL schema of the transfer module. All tables live in schema dbo; connections use
-- Search Path=dbo so that both dbo.x and x resolve.
create schema if not exists dbo;
set search_path = dbo;

-- T-SQL isnull(a, b) used by the given SQL.
create function dbo.isnull(numeric, numeric) returns numeric as 'select coalesce($1, $2)' language sql immutable;

-- ============================== platform ==============================

-- 系统参数：没有的参数为关闭
create table s_sysparams (
    code varchar(20) primary key,
    value varchar(100),
    name varchar(100)
);

-- 单据编号规则：prefix + yyyyMMdd + 当日流水号
create table s_formbill (
    form_type int primary key,
    prefix varchar(10) not null,
    cur_date date,
    seq int not null default 0
);
insert into s_formbill(form_type, prefix) values
    (1016, 'TZ'), (1017, 'KT'), (1018, 'DB'), (1019, 'SH'), (1020, 'KQ'), (1021, 'KS'), (1030, 'CY');

-- 商户（客户）：parentid 为记账的上级商户
create table b_merchant (
    id varchar(50) primary key,
    merchantid varchar(20),
    s_name varchar(100),
    parentid varchar(50)
);

-- 店铺/仓库：lock_date 及以前的日期已锁帐
create table b_depot (
    id varchar(50) primary key,
    depotid varchar(20),
    s_name varchar(100),
    merchant_id varchar(50),
    lock_date date
);

create table b_style (
    id varchar(50) primary key,
    styleid varchar(50),
    style_name varchar(100),
    style_help varchar(50),
    st_type varchar(50),
    st_pitch varchar(50),
    st_xl varchar(50),
    st_weight numeric(18,2) default 0,
    x_price numeric(18,2) default 0,
    s_price numeric(18,2) default 0,
    j_cost numeric(18,2) default 0
);

-- 款式自定义属性：field 为 b_style 的列
create table b_styleattr (
    id int primary key,
    field varchar(50) not null,
    caption varchar(50) not null
);
insert into b_styleattr(id, field, caption) values
    (1101, 'st_type', '款式种类'), (1102, 'st_pitch', '款式定位'), (1103, 'st_xl', '款式小类');

create table b_color (
    id varchar(50) primary key,
    colorid varchar(20),
    color_name varchar(50)
);

create table b_size (
    id varchar(50) primary key,
    sizeid varchar(20),
    size_order int default 0
);

-- SKU：款式 + 颜色 + 尺码，sku_code 为条码
create table b_clothing (
    id varchar(50) primary key,
    style_id varchar(50) not null,
    color_id varchar(50) not null,
    size_id varchar(50) not null,
    sku_code varchar(50)
);

-- ============================== 仓店调拨单 ==============================

create table u_move (
    id varchar(50) primary key,
    states int default 0,
    code varchar(50),
    bill varchar(50),
    cz_id varchar(50),
    cz_code varchar(50),
    selltype varchar(20),
    salestype varchar(20),
    getselltype varchar(20),
    d_type int default 0,
    setmerchant_id varchar(50),
    setdepot_id varchar(50),
    depot_id varchar(50),
    merchant_id varchar(50),
    set_date timestamp,
    get_date timestamp,
    setdate timestamp,
    comment varchar(500),
    backrate numeric(18,4),
    backdate timestamp,
    sum_backmoney numeric(18,2) default 0,
    sum_nums numeric(18,0) default 0,
    sum_jmoney numeric(18,2) default 0,
    sum_xmoney numeric(18,2) default 0,
    discount numeric(18,4) default 0,
    createtime timestamp,
    creator_id varchar(50),
    creator varchar(50),
    tmid varchar(50),
    modifytime timestamp,
    modifier varchar(50),
    chk_sure int default 0,
    chk_date timestamp,
    chk_operator varchar(50),
    chk_comment varchar(500),
    sure int default 0,
    sure_date timestamp,
    sure_operator varchar(50),
    sure_comment varchar(500),
    getchk_sure int default 0,
    getchk_date timestamp,
    getchk_operator varchar(50),
    get_sure int default 0,
    getsure_date timestamp,
    getsure_operator varchar(50),
    get_comment varchar(500),
    ov_sure int default 0,
    wms_states int default 0
);

-- 款式明细与尺码明细；跨区调拨单、调拨通知单的明细表同结构
create table u_movestyle (
    id varchar(50) primary key,
    code varchar(50) not null,
    boxid varchar(50),
    style_id varchar(50),
    x_price numeric(18,2),
    discount numeric(18,4),
    s_price numeric(18,2),
    nums int,
    j_price numeric(18,2),
    j_cost numeric(18,2),
    comment varchar(500),
    get_s_price numeric(18,2),
    get_x_price numeric(18,2),
    get_discount numeric(18,4)
);

create table u_movesub (
    id varchar(50) primary key,
    code varchar(50) not null,
    style_code varchar(50) not null,
    clothing_id varchar(50),
    nums int,
    j_cost numeric(18,2),
    j_price numeric(18,2),
    x_price numeric(18,2),
    discount numeric(18,4),
    s_price numeric(18,2),
    comment varchar(500),
    get_s_price numeric(18,2),
    get_x_price numeric(18,2),
    get_discount numeric(18,4)
);

-- 条码箱：cz_id 为所属单据（调拨单、合并发货单或差异单），d_type 0 调拨单 / 10 合并发货单；
-- get_user 最后读入收货数量的人，cy_id 由此箱生成的收货差异单
create table u_tmbox (
    id varchar(50) primary key,
    del int default 0,
    code varchar(50),
    cz_id varchar(50),
    cz_code varchar(50),
    d_type int default 0,
    sellbox varchar(50),
    btype int default 0,
    depot_id varchar(50),
    znums int default 0,
    get_nums int default 0,
    get_sure int default 0,
    get_sure_name varchar(20),
    get_sure_date timestamp,
    get_sure_user varchar(50),
    get_user varchar(50),
    cy_id varchar(50),
    cr_date timestamp,
    cr_user varchar(50)
);

-- 条码箱明细：nums 装箱数量，get_nums 收货数量
create table u_tmboxsub (
    id varchar(50) primary key,
    box_id varchar(50) not null,
    clothing_id varchar(50),
    nums int default 0,
    get_nums int default 0
);

-- ============================== 跨区调拨发货单 ==============================

-- 合计：sh_nums 发货数量，msum 现价金额，mmum 发货方结算金额，bbsum 收货方结算金额（款式明细 get_s_price）
create table u_msell (
    id varchar(50) primary key,
    states int default 0,
    code varchar(50),
    bill varchar(50),
    cz_id varchar(50),
    cz_code varchar(50),
    salestype varchar(20),
    selltype varchar(20),
    getselltype varchar(20),
    d_type int default 0,
    setmerchant_id varchar(50),
    setdepot_id varchar(50),
    depot_id varchar(50),
    merchant_id varchar(50),
    set_date timestamp,
    get_date timestamp,
    rq timestamp,
    comment varchar(500),
    backrate numeric(18,4),
    backdate timestamp,
    th_nums numeric(18,0) default 0,
    sh_nums numeric(18,0) default 0,
    msum numeric(18,2) default 0,
    mmum numeric(18,2) default 0,
    bbsum numeric(18,2) default 0,
    time timestamp,
    creater varchar(50),
    createname varchar(50),
    operator1 varchar(50),
    chk_sure int default 0,
    chk_date timestamp,
    chk_operator varchar(50),
    chk_comment varchar(500),
    sure int default 0,
    sure_date timestamp,
    sure_operator varchar(50),
    sure_comment varchar(500),
    getchk_sure int default 0,
    getchk_date timestamp,
    getchk_operator varchar(50),
    get_sure int default 0,
    getsure_date timestamp,
    getsure_operator varchar(50),
    get_comment varchar(500),
    ov_sure int default 0
);

create table u_msellstyle (like u_movestyle including all);

create table u_msellsub (like u_movesub including all);

-- 复核改价记录：pid 为一次改价的批号，style_id 为款式明细 id
create table u_finan_price (
    id varchar(50) primary key,
    pid varchar(50) not null,
    style_code varchar(50),
    style_id varchar(50),
    x_price numeric(18,2),
    discount numeric(18,4),
    s_price numeric(18,2),
    nums int,
    log_x_price numeric(18,2),
    log_discount numeric(18,4),
    log_s_price numeric(18,2),
    get_x_price numeric(18,2),
    get_discount numeric(18,4),
    get_s_price numeric(18,2),
    time timestamp,
    operator1 varchar(50)
);

-- 商户账目：merchant_id 为记账商户（b_merchant.parentid）；按已登帐跨区调拨单重算，
-- msell_out 发货方结算金额，msell_in 收货方结算金额，balance = msell_out - msell_in
create table u_merchant_account (
    merchant_id varchar(50) primary key,
    msell_out numeric(18,2) default 0,
    msell_in numeric(18,2) default 0,
    balance numeric(18,2) default 0,
    calc_date timestamp
);

-- ============================== 调拨通知单 ==============================

create table u_moveplan (
    id varchar(50) primary key,
    states int default 0,
    code varchar(50),
    bill varchar(50),
    cz_id varchar(50),
    cz_code varchar(50),
    selltype varchar(20),
    salestype varchar(20),
    getselltype varchar(20),
    d_type int default 0,
    setmerchant_id varchar(50),
    setdepot_id varchar(50),
    depot_id varchar(50),
    merchant_id varchar(50),
    set_date timestamp,
    get_date timestamp,
    date timestamp,
    comment varchar(500),
    backrate numeric(18,4),
    backdate timestamp,
    znums numeric(18,0) default 0,
    xpsums numeric(18,2) default 0,
    spsums numeric(18,2) default 0,
    getspsums numeric(18,2) default 0,
    chk_sure int default 0,
    chk_end int default 0,
    chk_date timestamp,
    chk_operator varchar(50),
    chk_comment varchar(500),
    sure int default 0,
    sure_date timestamp,
    sure_operator varchar(50),
    sure_comment varchar(500),
    ov_sure int default 0,
    wms_states int default 0,
    cr_date timestamp,
    cr_user varchar(50),
    cr_name varchar(50)
);

create table u_moveplanstyle (like u_movestyle including all);

create table u_moveplansub (like u_movesub including all);

-- 通知单已发数量：code 为通知单 id，mvfc_nums 仓店调拨已发，kqfc_nums 跨区调拨已发
create table u_form_refsub (
    code varchar(50) primary key,
    mvfc_nums numeric(18,0) default 0,
    kqfc_nums numeric(18,0) default 0
);

-- 物流信息：code 为所属单据 id（通知单、调拨单或跨区调拨单），dtime 物流日期
create table u_logistics (
    id varchar(50) primary key,
    code varchar(50),
    dtime timestamp,
    exp_name varchar(100),
    exp_number varchar(100),
    set_company varchar(100),
    set_name varchar(50),
    set_province varchar(50),
    set_phone varchar(50),
    set_mobile varchar(50),
    set_address varchar(200),
    get_company varchar(100),
    get_name varchar(50),
    get_province varchar(50),
    get_phone varchar(50),
    get_mobile varchar(50),
    get_address varchar(200),
    exp_nums int,
    exp_cartons int,
    exp_weight numeric(18,2),
    exp_weight_sure numeric(18,2),
    exp_extra numeric(18,2),
    exp_discount numeric(18,4),
    exp_s_price numeric(18,2),
    exp_fkfs varchar(20),
    exp_y_price numeric(18,2),
    exp_capacity numeric(18,2),
    comment varchar(500),
    create_time timestamp,
    create_user varchar(50)
);

create view view_wms_states as
    select * from (values (0, '未下发'), (1, '已下发'), (2, '拣货中'), (3, '已完成')) as v(wms_states, wms_name);

-- 临时信誉额度申请：cz_id 为通知单 id；未审核（chk_sure 0）或未过期（end_date 未过）时不允许删除通知单明细
create table u_quotasp (
    id varchar(50) primary key,
    cz_id varchar(50) not null,
    merchant_id varchar(50),
    quota numeric(18,2) default 0,
    chk_sure int default 0,
    end_date date,
    cr_date timestamp default now()
);

-- 店铺/仓库订货折扣：读入发货地/收货地订货折扣时用
create table b_depot_dhdis (
    depot_id varchar(50) primary key,
    discount numeric(18,4) not null
);

-- 后台任务队列：params 为调用参数（JSON），states 0 待运行 / 1 完成 / -1 失败
create table s_queue_task (
    task_id int primary key,
    api varchar(100) not null
);
insert into s_queue_task(task_id, api) values
    (1022001001, 'business.moverz.plan.tomove.task'), (1022002001, 'business.moverz.plan.tomsell.task');

create table s_queue (
    id varchar(50) primary key,
    task_id int not null,
    title varchar(200),
    params text,
    states int default 0,
    cr_date timestamp default now(),
    run_date timestamp,
    result varchar(500)
);

-- 批量单据操作日志：updateid 为所操作的单据 id，states 0 登帐 / 1 生成下级单据 / -1 失败
create table u_batchbill_log (
    bill_id varchar(50) primary key,
    typename varchar(50),
    updateid varchar(50),
    msg varchar(1000),
    states int,
    cr_user varchar(50),
    cr_date timestamp default now(),
    data text
);

-- ============================== 合并发货单与收货差异单 ==============================

-- 合并发货单：把几张仓店调拨单合并发货，按箱收货（箱 d_type 10，cz_id 为合并发货单）
create table u_movejh (
    id varchar(50) primary key,
    code varchar(50),
    bill varchar(50),
    setmerchant_id varchar(50),
    setdepot_id varchar(50),
    merchant_id varchar(50),
    depot_id varchar(50),
    setdate timestamp,
    comment varchar(500),
    sum_nums numeric(18,0) default 0,
    sum_xmoney numeric(18,2) default 0,
    createtime timestamp,
    creator varchar(50),
    sure int default 0,
    sure_date timestamp,
    sure_operator varchar(50),
    getchk_sure int default 0,
    getchk_date timestamp,
    getchk_operator varchar(50),
    get_sure int default 0,
    getsure_date timestamp,
    getsure_operator varchar(50),
    get_comment varchar(500)
);

-- 合并发货单包含的调拨单：code 为合并发货单 id
create table u_movejhsub (
    id varchar(50) primary key,
    code varchar(50) not null,
    move_id varchar(50) not null
);

-- 收货差异单：cz_id 为调拨单或合并发货单，明细数量 = 装箱数量 - 收货数量
create table u_outindentset (
    id varchar(50) primary key,
    sure int default 0,
    code varchar(50),
    bill varchar(50),
    type_id varchar(20),
    rettype int,
    cz_id varchar(50),
    cz_code varchar(50),
    merchant_id varchar(50),
    depot_id varchar(50),
    setdepot_id varchar(50),
    setmerchant_id varchar(50),
    date timestamp,
    sure_date timestamp,
    order_date timestamp,
    comment varchar(500),
    iseffect int default 0,
    fsliucheng int default 0,
    billsourc int default 0,
    znums numeric(18,0) default 0,
    xpsums numeric(18,2) default 0,
    spsums numeric(18,2) default 0,
    cr_date timestamp,
    cr_user varchar(50),
    cr_name varchar(50)
);

create table u_outindentsetstyle (
    id varchar(50) primary key,
    code varchar(50) not null,
    style_id varchar(50),
    nums int,
    x_price numeric(18,2),
    discount numeric(18,4),
    s_price numeric(18,2),
    j_cost numeric(18,2)
);

create table u_outindentsetsub (
    id varchar(50) primary key,
    code varchar(50) not null,
    style_code varchar(50) not null,
    clothing_id varchar(50),
    nums int,
    x_price numeric(18,2),
    discount numeric(18,4),
    s_price numeric(18,2),
    j_cost numeric(18,2)
);
