/*
 * A MonoBehaviour whose constructor assigns 295 numbered fields, each a new list of two strings
 * taken from parameterless getters on AppText.LabelStrings. The assignments run in field order,
 * and every getter call runs again each time a pair is reused. Many pairs appear under several
 * field numbers, so the fields hold fewer distinct texts than there are fields.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class StringPairTables : MonoBehaviour
{
    /// <summary>
    /// This constructor fills 295 two-entry lists, each built as a new List holding exactly two
    /// strings read from aa.a, first the left entry and then the right. Because it runs in the
    /// constructor of a MonoBehaviour, Unity may call it off the main thread and more than once
    /// (for example during serialization or when an instance is created in the editor), so the
    /// getters on aa.a must not touch scene objects or other Unity APIs that require the main
    /// thread.
    /// </summary>
    public StringPairTables()
    {
        // Inside each initializer the left getter runs first and the right one second, and each is
        // added in turn. So index 0 is always the left entry and Count is 2. Any field initializer
        // runs before this body, so these lists are the final values. If a getter throws,
        // construction stops there and later fields are left unassigned by this body.
        lineBuffer1 = new List<string> { AppText.LabelStrings.crp(), AppText.LabelStrings.crq() };
        lineBuffer2 = new List<string> { AppText.LabelStrings.crr(), AppText.LabelStrings.crs() };
        lineBuffer3 = new List<string> { AppText.LabelStrings.crt(), AppText.LabelStrings.cru() };
        lineBuffer4 = new List<string> { AppText.LabelStrings.crv(), AppText.LabelStrings.crw() };
        lineBuffer5 = new List<string> { AppText.LabelStrings.crx(), AppText.LabelStrings.cry() };
        lineBuffer6 = new List<string> { AppText.LabelStrings.crz(), AppText.LabelStrings.csa() };
        lineBuffer7 = new List<string> { AppText.LabelStrings.csb(), AppText.LabelStrings.csc() };
        lineBuffer8 = new List<string> { AppText.LabelStrings.csd(), AppText.LabelStrings.cse() };
        lineBuffer9 = new List<string> { AppText.LabelStrings.csf(), AppText.LabelStrings.csg() };
        lineBuffer10 = new List<string> { AppText.LabelStrings.csh(), AppText.LabelStrings.csi() };
        lineBuffer11 = new List<string> { AppText.LabelStrings.csj(), AppText.LabelStrings.csk() };
        lineBuffer12 = new List<string> { AppText.LabelStrings.csl(), AppText.LabelStrings.csm() };
        // lineBuffer13 and lineBuffer14 are built from the same pair of getters, ccb and csn, and
        // the same pair appears again for lineBuffer57 and lineBuffer58. Each field still gets its
        // own List instance, so changing one list's entries at runtime does not alter the others.
        // Only the text is shared, and only as far as aa.a returns the same string each time.
        lineBuffer13 = new List<string> { AppText.LabelStrings.ccb(), AppText.LabelStrings.csn() };
        lineBuffer14 = new List<string> { AppText.LabelStrings.ccb(), AppText.LabelStrings.csn() };
        // The cso/csp pair is used again for lineBuffer59 and lineBuffer69, so three fields share
        // this text in separate lists.
        lineBuffer15 = new List<string> { AppText.LabelStrings.cso(), AppText.LabelStrings.csp() };
        lineBuffer16 = new List<string> { AppText.LabelStrings.csq(), AppText.LabelStrings.csr() };
        // The css/cst pair comes back for lineBuffer62 and lineBuffer64. Editing what these
        // getters return changes all three tables.
        lineBuffer17 = new List<string> { AppText.LabelStrings.css(), AppText.LabelStrings.cst() };
        lineBuffer18 = new List<string> { AppText.LabelStrings.csu(), AppText.LabelStrings.csv() };
        lineBuffer19 = new List<string> { AppText.LabelStrings.csw(), AppText.LabelStrings.csx() };
        lineBuffer20 = new List<string> { AppText.LabelStrings.csy(), AppText.LabelStrings.csz() };
        lineBuffer21 = new List<string> { AppText.LabelStrings.cta(), AppText.LabelStrings.ctb() };
        // lineBuffer67 uses the same ctc/ctd pair, so it reads the same two entries as this field.
        lineBuffer22 = new List<string> { AppText.LabelStrings.ctc(), AppText.LabelStrings.ctd() };
        lineBuffer23 = new List<string> { AppText.LabelStrings.cte(), AppText.LabelStrings.ctf() };
        lineBuffer24 = new List<string> { AppText.LabelStrings.ctg(), AppText.LabelStrings.cth() };
        lineBuffer25 = new List<string> { AppText.LabelStrings.cti(), AppText.LabelStrings.ctj() };
        lineBuffer26 = new List<string> { AppText.LabelStrings.ctk(), AppText.LabelStrings.ctl() };
        lineBuffer27 = new List<string> { AppText.LabelStrings.ctm(), AppText.LabelStrings.ctn() };
        lineBuffer28 = new List<string> { AppText.LabelStrings.cto(), AppText.LabelStrings.ctp() };
        lineBuffer29 = new List<string> { AppText.LabelStrings.ctq(), AppText.LabelStrings.ctr() };
        lineBuffer30 = new List<string> { AppText.LabelStrings.cts(), AppText.LabelStrings.ctt() };
        lineBuffer31 = new List<string> { AppText.LabelStrings.ctu(), AppText.LabelStrings.ctv() };
        lineBuffer32 = new List<string> { AppText.LabelStrings.ctw(), AppText.LabelStrings.ctx() };
        lineBuffer33 = new List<string> { AppText.LabelStrings.cty(), AppText.LabelStrings.ctz() };
        lineBuffer34 = new List<string> { AppText.LabelStrings.cua(), AppText.LabelStrings.cub() };
        lineBuffer35 = new List<string> { AppText.LabelStrings.cuc(), AppText.LabelStrings.cud() };
        lineBuffer36 = new List<string> { AppText.LabelStrings.cue(), AppText.LabelStrings.cuf() };
        lineBuffer37 = new List<string> { AppText.LabelStrings.cug(), AppText.LabelStrings.cuh() };
        lineBuffer38 = new List<string> { AppText.LabelStrings.cui(), AppText.LabelStrings.cuj() };
        lineBuffer39 = new List<string> { AppText.LabelStrings.cuk(), AppText.LabelStrings.cul() };
        lineBuffer40 = new List<string> { AppText.LabelStrings.cum(), AppText.LabelStrings.cun() };
        lineBuffer41 = new List<string> { AppText.LabelStrings.cuo(), AppText.LabelStrings.cup() };
        lineBuffer42 = new List<string> { AppText.LabelStrings.cuq(), AppText.LabelStrings.cur() };
        lineBuffer43 = new List<string> { AppText.LabelStrings.cus(), AppText.LabelStrings.cut() };
        lineBuffer44 = new List<string> { AppText.LabelStrings.cuu(), AppText.LabelStrings.cuv() };
        lineBuffer45 = new List<string> { AppText.LabelStrings.cuw(), AppText.LabelStrings.cux() };
        lineBuffer46 = new List<string> { AppText.LabelStrings.cuy(), AppText.LabelStrings.cuz() };
        lineBuffer47 = new List<string> { AppText.LabelStrings.cva(), AppText.LabelStrings.cvb() };
        lineBuffer48 = new List<string> { AppText.LabelStrings.cvc(), AppText.LabelStrings.cvd() };
        lineBuffer49 = new List<string> { AppText.LabelStrings.cve(), AppText.LabelStrings.cvf() };
        // lineBuffer50 to lineBuffer52 repeat the getter pairs of lineBuffer45 to lineBuffer47
        // (cuw/cux, cuy/cuz, cva/cvb), and lineBuffer97 and lineBuffer98 repeat cuy/cuz and
        // cva/cvb once more. To change the text of just one of these tables, point that line at
        // different getters rather than editing what aa.a returns, because that would change every
        // table that reads it.
        lineBuffer50 = new List<string> { AppText.LabelStrings.cuw(), AppText.LabelStrings.cux() };
        lineBuffer51 = new List<string> { AppText.LabelStrings.cuy(), AppText.LabelStrings.cuz() };
        lineBuffer52 = new List<string> { AppText.LabelStrings.cva(), AppText.LabelStrings.cvb() };
        lineBuffer53 = new List<string> { AppText.LabelStrings.cvg(), AppText.LabelStrings.cvh() };
        lineBuffer54 = new List<string> { AppText.LabelStrings.cvi(), AppText.LabelStrings.cvj() };
        // lineBuffer55 repeats the csl/csm pair of lineBuffer12, and lineBuffer60 repeats the
        // csh/csi pair of lineBuffer10. Here the same text is placed under two field numbers, so
        // code that reads either field sees identical entries.
        lineBuffer55 = new List<string> { AppText.LabelStrings.csl(), AppText.LabelStrings.csm() };
        lineBuffer56 = new List<string> { AppText.LabelStrings.cvk(), AppText.LabelStrings.cvl() };
        lineBuffer57 = new List<string> { AppText.LabelStrings.ccb(), AppText.LabelStrings.csn() };
        lineBuffer58 = new List<string> { AppText.LabelStrings.ccb(), AppText.LabelStrings.csn() };
        lineBuffer59 = new List<string> { AppText.LabelStrings.cso(), AppText.LabelStrings.csp() };
        lineBuffer60 = new List<string> { AppText.LabelStrings.csh(), AppText.LabelStrings.csi() };
        lineBuffer61 = new List<string> { AppText.LabelStrings.cvm(), AppText.LabelStrings.cvn() };
        lineBuffer62 = new List<string> { AppText.LabelStrings.css(), AppText.LabelStrings.cst() };
        lineBuffer63 = new List<string> { AppText.LabelStrings.cvo(), AppText.LabelStrings.cvp() };
        // This field and lineBuffer62 hold the same text as lineBuffer17, with lineBuffer63
        // between them holding a pair of its own.
        lineBuffer64 = new List<string> { AppText.LabelStrings.css(), AppText.LabelStrings.cst() };
        // cvq is paired with ctb here, and ctb is also the right entry of lineBuffer21. So the
        // left entries differ (cta versus cvq) while the right entries match. The same cvq/ctb
        // pair is used again for lineBuffer152 and lineBuffer270.
        lineBuffer65 = new List<string> { AppText.LabelStrings.cvq(), AppText.LabelStrings.ctb() };
        lineBuffer66 = new List<string> { AppText.LabelStrings.cvr(), AppText.LabelStrings.cvs() };
        lineBuffer67 = new List<string> { AppText.LabelStrings.ctc(), AppText.LabelStrings.ctd() };
        // Both entries of this pair come from the same getter cvt, so index 0 and index 1 hold the
        // same text. Code that tells the two entries apart by content instead of by position
        // cannot distinguish them here. The same applies to lineBuffer81, which uses cwq twice.
        lineBuffer68 = new List<string> { AppText.LabelStrings.cvt(), AppText.LabelStrings.cvt() };
        lineBuffer69 = new List<string> { AppText.LabelStrings.cso(), AppText.LabelStrings.csp() };
        lineBuffer70 = new List<string> { AppText.LabelStrings.cvu(), AppText.LabelStrings.cvv() };
        lineBuffer71 = new List<string> { AppText.LabelStrings.cvw(), AppText.LabelStrings.cvx() };
        lineBuffer72 = new List<string> { AppText.LabelStrings.cvy(), AppText.LabelStrings.cvz() };
        lineBuffer73 = new List<string> { AppText.LabelStrings.cwa(), AppText.LabelStrings.cwb() };
        lineBuffer74 = new List<string> { AppText.LabelStrings.cwc(), AppText.LabelStrings.cwd() };
        lineBuffer75 = new List<string> { AppText.LabelStrings.cwe(), AppText.LabelStrings.cwf() };
        lineBuffer76 = new List<string> { AppText.LabelStrings.cwg(), AppText.LabelStrings.cwh() };
        lineBuffer77 = new List<string> { AppText.LabelStrings.cwi(), AppText.LabelStrings.cwj() };
        lineBuffer78 = new List<string> { AppText.LabelStrings.cwk(), AppText.LabelStrings.cwl() };
        lineBuffer79 = new List<string> { AppText.LabelStrings.cwm(), AppText.LabelStrings.cwn() };
        lineBuffer80 = new List<string> { AppText.LabelStrings.cwo(), AppText.LabelStrings.cwp() };
        lineBuffer81 = new List<string> { AppText.LabelStrings.cwq(), AppText.LabelStrings.cwq() };
        lineBuffer82 = new List<string> { AppText.LabelStrings.cwr(), AppText.LabelStrings.cws() };
        lineBuffer83 = new List<string> { AppText.LabelStrings.cwt(), AppText.LabelStrings.cwu() };
        lineBuffer84 = new List<string> { AppText.LabelStrings.cwv(), AppText.LabelStrings.cww() };
        lineBuffer85 = new List<string> { AppText.LabelStrings.cwx(), AppText.LabelStrings.cwy() };
        lineBuffer86 = new List<string> { AppText.LabelStrings.cwz(), AppText.LabelStrings.cxa() };
        lineBuffer87 = new List<string> { AppText.LabelStrings.cxb(), AppText.LabelStrings.cxc() };
        lineBuffer88 = new List<string> { AppText.LabelStrings.cxd(), AppText.LabelStrings.cxe() };
        lineBuffer89 = new List<string> { AppText.LabelStrings.cxf(), AppText.LabelStrings.cxg() };
        lineBuffer90 = new List<string> { AppText.LabelStrings.cxh(), AppText.LabelStrings.cxi() };
        lineBuffer91 = new List<string> { AppText.LabelStrings.cxj(), AppText.LabelStrings.cxk() };
        lineBuffer92 = new List<string> { AppText.LabelStrings.cxl(), AppText.LabelStrings.cxm() };
        lineBuffer93 = new List<string> { AppText.LabelStrings.cxn(), AppText.LabelStrings.cxo() };
        lineBuffer94 = new List<string> { AppText.LabelStrings.cxp(), AppText.LabelStrings.cxq() };
        lineBuffer95 = new List<string> { AppText.LabelStrings.cxr(), AppText.LabelStrings.cxs() };
        lineBuffer96 = new List<string> { AppText.LabelStrings.cxt(), AppText.LabelStrings.cxu() };
        lineBuffer97 = new List<string> { AppText.LabelStrings.cuy(), AppText.LabelStrings.cuz() };
        lineBuffer98 = new List<string> { AppText.LabelStrings.cva(), AppText.LabelStrings.cvb() };
        lineBuffer99 = new List<string> { AppText.LabelStrings.cxv(), AppText.LabelStrings.cxw() };
        lineBuffer100 = new List<string> { AppText.LabelStrings.cxx(), AppText.LabelStrings.cxy() };
        lineBuffer101 = new List<string> { AppText.LabelStrings.cxz(), AppText.LabelStrings.cya() };
        lineBuffer102 = new List<string> { AppText.LabelStrings.cyb(), AppText.LabelStrings.cyc() };
        lineBuffer103 = new List<string> { AppText.LabelStrings.cyd(), AppText.LabelStrings.cye() };
        lineBuffer104 = new List<string> { AppText.LabelStrings.cyf(), AppText.LabelStrings.cyg() };
        lineBuffer105 = new List<string> { AppText.LabelStrings.cyh(), AppText.LabelStrings.cyi() };
        lineBuffer106 = new List<string> { AppText.LabelStrings.cyj(), AppText.LabelStrings.cyk() };
        lineBuffer107 = new List<string> { AppText.LabelStrings.cyl(), AppText.LabelStrings.cym() };
        lineBuffer108 = new List<string> { AppText.LabelStrings.cyn(), AppText.LabelStrings.cyo() };
        lineBuffer109 = new List<string> { AppText.LabelStrings.cyp(), AppText.LabelStrings.cyq() };
        lineBuffer110 = new List<string> { AppText.LabelStrings.cyr(), AppText.LabelStrings.cys() };
        lineBuffer111 = new List<string> { AppText.LabelStrings.cyt(), AppText.LabelStrings.cyu() };
        // lineBuffer224 repeats this cyv/cyw pair.
        lineBuffer112 = new List<string> { AppText.LabelStrings.cyv(), AppText.LabelStrings.cyw() };
        lineBuffer113 = new List<string> { AppText.LabelStrings.cyx(), AppText.LabelStrings.cyy() };
        lineBuffer114 = new List<string> { AppText.LabelStrings.cyz(), AppText.LabelStrings.cza() };
        lineBuffer115 = new List<string> { AppText.LabelStrings.czb(), AppText.LabelStrings.czc() };
        lineBuffer116 = new List<string> { AppText.LabelStrings.czd(), AppText.LabelStrings.cze() };
        lineBuffer117 = new List<string> { AppText.LabelStrings.czf(), AppText.LabelStrings.czg() };
        lineBuffer118 = new List<string> { AppText.LabelStrings.czh(), AppText.LabelStrings.czi() };
        lineBuffer119 = new List<string> { AppText.LabelStrings.czj(), AppText.LabelStrings.czk() };
        lineBuffer120 = new List<string> { AppText.LabelStrings.czl(), AppText.LabelStrings.czm() };
        lineBuffer121 = new List<string> { AppText.LabelStrings.czn(), AppText.LabelStrings.czo() };
        lineBuffer122 = new List<string> { AppText.LabelStrings.czp(), AppText.LabelStrings.czq() };
        // This field sits right after lineBuffer122 and repeats its czp/czq pair, so the two
        // neighbouring fields read alike.
        lineBuffer123 = new List<string> { AppText.LabelStrings.czp(), AppText.LabelStrings.czq() };
        lineBuffer124 = new List<string> { AppText.LabelStrings.czr(), AppText.LabelStrings.czs() };
        // czt is paired with cru, which is also the right entry of lineBuffer3, so this list
        // shares its second entry with that table but has a different first entry. lineBuffer177
        // repeats the czt/cru pair exactly.
        lineBuffer125 = new List<string> { AppText.LabelStrings.czt(), AppText.LabelStrings.cru() };
        lineBuffer126 = new List<string> { AppText.LabelStrings.czu(), AppText.LabelStrings.czv() };
        lineBuffer127 = new List<string> { AppText.LabelStrings.czw(), AppText.LabelStrings.czx() };
        lineBuffer128 = new List<string> { AppText.LabelStrings.czy(), AppText.LabelStrings.czz() };
        lineBuffer129 = new List<string> { AppText.LabelStrings.daa(), AppText.LabelStrings.dab() };
        lineBuffer130 = new List<string> { AppText.LabelStrings.dac(), AppText.LabelStrings.dad() };
        lineBuffer131 = new List<string> { AppText.LabelStrings.dae(), AppText.LabelStrings.daf() };
        lineBuffer132 = new List<string> { AppText.LabelStrings.dag(), AppText.LabelStrings.dah() };
        lineBuffer133 = new List<string> { AppText.LabelStrings.dai(), AppText.LabelStrings.daj() };
        lineBuffer134 = new List<string> { AppText.LabelStrings.dak(), AppText.LabelStrings.dal() };
        lineBuffer135 = new List<string> { AppText.LabelStrings.dam(), AppText.LabelStrings.dan() };
        lineBuffer136 = new List<string> { AppText.LabelStrings.dao(), AppText.LabelStrings.dap() };
        lineBuffer137 = new List<string> { AppText.LabelStrings.daq(), AppText.LabelStrings.dar() };
        lineBuffer138 = new List<string> { AppText.LabelStrings.das(), AppText.LabelStrings.dat() };
        lineBuffer139 = new List<string> { AppText.LabelStrings.dau(), AppText.LabelStrings.dav() };
        lineBuffer140 = new List<string> { AppText.LabelStrings.daw(), AppText.LabelStrings.dax() };
        lineBuffer141 = new List<string> { AppText.LabelStrings.day(), AppText.LabelStrings.daz() };
        lineBuffer142 = new List<string> { AppText.LabelStrings.dba(), AppText.LabelStrings.dbb() };
        lineBuffer143 = new List<string> { AppText.LabelStrings.dbc(), AppText.LabelStrings.dbd() };
        lineBuffer144 = new List<string> { AppText.LabelStrings.dbe(), AppText.LabelStrings.dbf() };
        // The dbg/dbh pair of this field is used again for lineBuffer287, and the dbi/dbj pair of
        // the next field for lineBuffer265.
        lineBuffer145 = new List<string> { AppText.LabelStrings.dbg(), AppText.LabelStrings.dbh() };
        lineBuffer146 = new List<string> { AppText.LabelStrings.dbi(), AppText.LabelStrings.dbj() };
        lineBuffer147 = new List<string> { AppText.LabelStrings.dbk(), AppText.LabelStrings.dbl() };
        lineBuffer148 = new List<string> { AppText.LabelStrings.dbm(), AppText.LabelStrings.dbn() };
        // The dbo/dbp pair is used again for lineBuffer268.
        lineBuffer149 = new List<string> { AppText.LabelStrings.dbo(), AppText.LabelStrings.dbp() };
        lineBuffer150 = new List<string> { AppText.LabelStrings.dbq(), AppText.LabelStrings.dbr() };
        lineBuffer151 = new List<string> { AppText.LabelStrings.dbs(), AppText.LabelStrings.dbt() };
        lineBuffer152 = new List<string> { AppText.LabelStrings.cvq(), AppText.LabelStrings.ctb() };
        // The dbu/dbv pair is used again for lineBuffer271.
        lineBuffer153 = new List<string> { AppText.LabelStrings.dbu(), AppText.LabelStrings.dbv() };
        lineBuffer154 = new List<string> { AppText.LabelStrings.dbw(), AppText.LabelStrings.dbx() };
        lineBuffer155 = new List<string> { AppText.LabelStrings.dby(), AppText.LabelStrings.dbz() };
        // dca also opens lineBuffer274, but there it is paired with dji.
        lineBuffer156 = new List<string> { AppText.LabelStrings.dca(), AppText.LabelStrings.dcb() };
        lineBuffer157 = new List<string> { AppText.LabelStrings.dcc(), AppText.LabelStrings.dcd() };
        lineBuffer158 = new List<string> { AppText.LabelStrings.dce(), AppText.LabelStrings.dcf() };
        lineBuffer159 = new List<string> { AppText.LabelStrings.dcg(), AppText.LabelStrings.dch() };
        lineBuffer160 = new List<string> { AppText.LabelStrings.dci(), AppText.LabelStrings.dcj() };
        lineBuffer161 = new List<string> { AppText.LabelStrings.dck(), AppText.LabelStrings.dcl() };
        lineBuffer162 = new List<string> { AppText.LabelStrings.dcm(), AppText.LabelStrings.dcn() };
        lineBuffer163 = new List<string> { AppText.LabelStrings.dco(), AppText.LabelStrings.dcp() };
        lineBuffer164 = new List<string> { AppText.LabelStrings.dcq(), AppText.LabelStrings.dcr() };
        lineBuffer165 = new List<string> { AppText.LabelStrings.dcs(), AppText.LabelStrings.dct() };
        lineBuffer166 = new List<string> { AppText.LabelStrings.dcu(), AppText.LabelStrings.dcv() };
        // The right entry here comes from jt, a getter that does not follow the three-letter
        // sequence used by its neighbours. Its text therefore comes from elsewhere in aa.a and is
        // not the next entry in order after dcw.
        lineBuffer167 = new List<string> { AppText.LabelStrings.dcw(), AppText.LabelStrings.jt() };
        // lineBuffer168 to lineBuffer174 use the same getter pairs as lineBuffer137 to
        // lineBuffer142, in a different order (dba/dbb, day/daz, dao/dap, then daq through daw).
        // lineBuffer259 to lineBuffer262 repeat daq/dar to daw/dax again. Each table keeps the
        // order of its own two entries, and only the field it is stored under changes.
        lineBuffer168 = new List<string> { AppText.LabelStrings.dba(), AppText.LabelStrings.dbb() };
        lineBuffer169 = new List<string> { AppText.LabelStrings.day(), AppText.LabelStrings.daz() };
        lineBuffer170 = new List<string> { AppText.LabelStrings.dao(), AppText.LabelStrings.dap() };
        lineBuffer171 = new List<string> { AppText.LabelStrings.daq(), AppText.LabelStrings.dar() };
        lineBuffer172 = new List<string> { AppText.LabelStrings.das(), AppText.LabelStrings.dat() };
        lineBuffer173 = new List<string> { AppText.LabelStrings.dau(), AppText.LabelStrings.dav() };
        lineBuffer174 = new List<string> { AppText.LabelStrings.daw(), AppText.LabelStrings.dax() };
        lineBuffer175 = new List<string> { AppText.LabelStrings.dcx(), AppText.LabelStrings.dcy() };
        lineBuffer176 = new List<string> { AppText.LabelStrings.dcz(), AppText.LabelStrings.dda() };
        lineBuffer177 = new List<string> { AppText.LabelStrings.czt(), AppText.LabelStrings.cru() };
        lineBuffer178 = new List<string> { AppText.LabelStrings.ddb(), AppText.LabelStrings.ddc() };
        lineBuffer179 = new List<string> { AppText.LabelStrings.ddd(), AppText.LabelStrings.dde() };
        lineBuffer180 = new List<string> { AppText.LabelStrings.ddf(), AppText.LabelStrings.ddg() };
        lineBuffer181 = new List<string> { AppText.LabelStrings.ddh(), AppText.LabelStrings.ddi() };
        // The ddj/ddk pair is used again for lineBuffer264.
        lineBuffer182 = new List<string> { AppText.LabelStrings.ddj(), AppText.LabelStrings.ddk() };
        lineBuffer183 = new List<string> { AppText.LabelStrings.ddl(), AppText.LabelStrings.ddm() };
        lineBuffer184 = new List<string> { AppText.LabelStrings.ddn(), AppText.LabelStrings.ddo() };
        lineBuffer185 = new List<string> { AppText.LabelStrings.ddp(), AppText.LabelStrings.ddq() };
        lineBuffer186 = new List<string> { AppText.LabelStrings.ddr(), AppText.LabelStrings.dds() };
        lineBuffer187 = new List<string> { AppText.LabelStrings.ddt(), AppText.LabelStrings.ddu() };
        lineBuffer188 = new List<string> { AppText.LabelStrings.ddv(), AppText.LabelStrings.ddw() };
        lineBuffer189 = new List<string> { AppText.LabelStrings.ddx(), AppText.LabelStrings.ddy() };
        lineBuffer190 = new List<string> { AppText.LabelStrings.ddz(), AppText.LabelStrings.dea() };
        lineBuffer191 = new List<string> { AppText.LabelStrings.deb(), AppText.LabelStrings.dec() };
        lineBuffer192 = new List<string> { AppText.LabelStrings.ded(), AppText.LabelStrings.dee() };
        lineBuffer193 = new List<string> { AppText.LabelStrings.def(), AppText.LabelStrings.deg() };
        lineBuffer194 = new List<string> { AppText.LabelStrings.deh(), AppText.LabelStrings.dei() };
        lineBuffer195 = new List<string> { AppText.LabelStrings.dej(), AppText.LabelStrings.dek() };
        // lineBuffer196 and lineBuffer197 repeat the ded/dee and def/deg pairs of lineBuffer192
        // and lineBuffer193, and lineBuffer200 and lineBuffer201 repeat them a third time. These
        // six fields hold only two distinct pairs of text.
        lineBuffer196 = new List<string> { AppText.LabelStrings.ded(), AppText.LabelStrings.dee() };
        lineBuffer197 = new List<string> { AppText.LabelStrings.def(), AppText.LabelStrings.deg() };
        lineBuffer198 = new List<string> { AppText.LabelStrings.del(), AppText.LabelStrings.dem() };
        lineBuffer199 = new List<string> { AppText.LabelStrings.den(), AppText.LabelStrings.deo() };
        lineBuffer200 = new List<string> { AppText.LabelStrings.ded(), AppText.LabelStrings.dee() };
        lineBuffer201 = new List<string> { AppText.LabelStrings.def(), AppText.LabelStrings.deg() };
        lineBuffer202 = new List<string> { AppText.LabelStrings.dep(), AppText.LabelStrings.deq() };
        lineBuffer203 = new List<string> { AppText.LabelStrings.der(), AppText.LabelStrings.des() };
        lineBuffer204 = new List<string> { AppText.LabelStrings.det(), AppText.LabelStrings.deu() };
        lineBuffer205 = new List<string> { AppText.LabelStrings.dev(), AppText.LabelStrings.dew() };
        lineBuffer206 = new List<string> { AppText.LabelStrings.dex(), AppText.LabelStrings.dey() };
        lineBuffer207 = new List<string> { AppText.LabelStrings.dez(), AppText.LabelStrings.dfa() };
        lineBuffer208 = new List<string> { AppText.LabelStrings.dfb(), AppText.LabelStrings.dfc() };
        lineBuffer209 = new List<string> { AppText.LabelStrings.dfd(), AppText.LabelStrings.dfe() };
        lineBuffer210 = new List<string> { AppText.LabelStrings.dff(), AppText.LabelStrings.dfg() };
        lineBuffer211 = new List<string> { AppText.LabelStrings.dfh(), AppText.LabelStrings.dfi() };
        lineBuffer212 = new List<string> { AppText.LabelStrings.dfj(), AppText.LabelStrings.dfk() };
        lineBuffer213 = new List<string> { AppText.LabelStrings.dfl(), AppText.LabelStrings.dfm() };
        lineBuffer214 = new List<string> { AppText.LabelStrings.dfn(), AppText.LabelStrings.dfo() };
        lineBuffer215 = new List<string> { AppText.LabelStrings.dfp(), AppText.LabelStrings.dfq() };
        lineBuffer216 = new List<string> { AppText.LabelStrings.dfr(), AppText.LabelStrings.dfs() };
        lineBuffer217 = new List<string> { AppText.LabelStrings.dft(), AppText.LabelStrings.dfu() };
        lineBuffer218 = new List<string> { AppText.LabelStrings.dfv(), AppText.LabelStrings.dfw() };
        lineBuffer219 = new List<string> { AppText.LabelStrings.dfx(), AppText.LabelStrings.dfy() };
        lineBuffer220 = new List<string> { AppText.LabelStrings.dfz(), AppText.LabelStrings.dga() };
        lineBuffer221 = new List<string> { AppText.LabelStrings.dgb(), AppText.LabelStrings.dgc() };
        lineBuffer222 = new List<string> { AppText.LabelStrings.dgd(), AppText.LabelStrings.dge() };
        lineBuffer223 = new List<string> { AppText.LabelStrings.dgf(), AppText.LabelStrings.dgg() };
        lineBuffer224 = new List<string> { AppText.LabelStrings.cyv(), AppText.LabelStrings.cyw() };
        lineBuffer225 = new List<string> { AppText.LabelStrings.dgh(), AppText.LabelStrings.dgi() };
        lineBuffer226 = new List<string> { AppText.LabelStrings.dgj(), AppText.LabelStrings.dgk() };
        lineBuffer227 = new List<string> { AppText.LabelStrings.dgl(), AppText.LabelStrings.dgm() };
        lineBuffer228 = new List<string> { AppText.LabelStrings.dgn(), AppText.LabelStrings.dgo() };
        lineBuffer229 = new List<string> { AppText.LabelStrings.dgp(), AppText.LabelStrings.dgq() };
        lineBuffer230 = new List<string> { AppText.LabelStrings.dgr(), AppText.LabelStrings.dgs() };
        lineBuffer231 = new List<string> { AppText.LabelStrings.dgt(), AppText.LabelStrings.dgu() };
        lineBuffer232 = new List<string> { AppText.LabelStrings.dgv(), AppText.LabelStrings.dgw() };
        lineBuffer233 = new List<string> { AppText.LabelStrings.dgx(), AppText.LabelStrings.dgy() };
        lineBuffer234 = new List<string> { AppText.LabelStrings.dgz(), AppText.LabelStrings.dha() };
        lineBuffer235 = new List<string> { AppText.LabelStrings.dhb(), AppText.LabelStrings.dhc() };
        lineBuffer236 = new List<string> { AppText.LabelStrings.dhd(), AppText.LabelStrings.dhe() };
        lineBuffer237 = new List<string> { AppText.LabelStrings.dhf(), AppText.LabelStrings.dhg() };
        lineBuffer238 = new List<string> { AppText.LabelStrings.dhh(), AppText.LabelStrings.dhi() };
        lineBuffer239 = new List<string> { AppText.LabelStrings.dhj(), AppText.LabelStrings.dhk() };
        lineBuffer240 = new List<string> { AppText.LabelStrings.dhl(), AppText.LabelStrings.dhm() };
        lineBuffer241 = new List<string> { AppText.LabelStrings.dhn(), AppText.LabelStrings.dho() };
        lineBuffer242 = new List<string> { AppText.LabelStrings.dhp(), AppText.LabelStrings.dhq() };
        lineBuffer243 = new List<string> { AppText.LabelStrings.dhr(), AppText.LabelStrings.dhs() };
        lineBuffer244 = new List<string> { AppText.LabelStrings.dht(), AppText.LabelStrings.dhu() };
        lineBuffer245 = new List<string> { AppText.LabelStrings.dhv(), AppText.LabelStrings.dhw() };
        lineBuffer246 = new List<string> { AppText.LabelStrings.dhx(), AppText.LabelStrings.dhy() };
        lineBuffer247 = new List<string> { AppText.LabelStrings.dhz(), AppText.LabelStrings.dia() };
        lineBuffer248 = new List<string> { AppText.LabelStrings.dib(), AppText.LabelStrings.dic() };
        lineBuffer249 = new List<string> { AppText.LabelStrings.did(), AppText.LabelStrings.die() };
        lineBuffer250 = new List<string> { AppText.LabelStrings.dif(), AppText.LabelStrings.dig() };
        lineBuffer251 = new List<string> { AppText.LabelStrings.dih(), AppText.LabelStrings.dii() };
        lineBuffer252 = new List<string> { AppText.LabelStrings.dij(), AppText.LabelStrings.dik() };
        lineBuffer253 = new List<string> { AppText.LabelStrings.dil(), AppText.LabelStrings.dim() };
        lineBuffer254 = new List<string> { AppText.LabelStrings.din(), AppText.LabelStrings.dio() };
        lineBuffer255 = new List<string> { AppText.LabelStrings.dip(), AppText.LabelStrings.diq() };
        lineBuffer256 = new List<string> { AppText.LabelStrings.dir(), AppText.LabelStrings.dis() };
        // dba is paired here with dit instead of dbb. This list shares its first entry with
        // lineBuffer142 and lineBuffer168, and shares dit as its second entry with lineBuffer291,
        // which has dkl as its first entry.
        lineBuffer257 = new List<string> { AppText.LabelStrings.dba(), AppText.LabelStrings.dit() };
        lineBuffer258 = new List<string> { AppText.LabelStrings.diu(), AppText.LabelStrings.div() };
        lineBuffer259 = new List<string> { AppText.LabelStrings.daq(), AppText.LabelStrings.dar() };
        lineBuffer260 = new List<string> { AppText.LabelStrings.das(), AppText.LabelStrings.dat() };
        lineBuffer261 = new List<string> { AppText.LabelStrings.dau(), AppText.LabelStrings.dav() };
        lineBuffer262 = new List<string> { AppText.LabelStrings.daw(), AppText.LabelStrings.dax() };
        lineBuffer263 = new List<string> { AppText.LabelStrings.diw(), AppText.LabelStrings.dix() };
        // From here to lineBuffer271, several fields reuse earlier pairs: ddj/ddk from
        // lineBuffer182, dbi/dbj from lineBuffer146, dbo/dbp from lineBuffer149 and dbu/dbv from
        // lineBuffer153. They are mixed in with new pairs.
        lineBuffer264 = new List<string> { AppText.LabelStrings.ddj(), AppText.LabelStrings.ddk() };
        lineBuffer265 = new List<string> { AppText.LabelStrings.dbi(), AppText.LabelStrings.dbj() };
        lineBuffer266 = new List<string> { AppText.LabelStrings.diy(), AppText.LabelStrings.diz() };
        lineBuffer267 = new List<string> { AppText.LabelStrings.dja(), AppText.LabelStrings.djb() };
        lineBuffer268 = new List<string> { AppText.LabelStrings.dbo(), AppText.LabelStrings.dbp() };
        lineBuffer269 = new List<string> { AppText.LabelStrings.djc(), AppText.LabelStrings.djd() };
        lineBuffer270 = new List<string> { AppText.LabelStrings.cvq(), AppText.LabelStrings.ctb() };
        lineBuffer271 = new List<string> { AppText.LabelStrings.dbu(), AppText.LabelStrings.dbv() };
        lineBuffer272 = new List<string> { AppText.LabelStrings.dje(), AppText.LabelStrings.djf() };
        lineBuffer273 = new List<string> { AppText.LabelStrings.djg(), AppText.LabelStrings.djh() };
        // dca is paired with dji here, while lineBuffer156 pairs dca with dcb. The first entry is
        // the same and the second is different.
        lineBuffer274 = new List<string> { AppText.LabelStrings.dca(), AppText.LabelStrings.dji() };
        lineBuffer275 = new List<string> { AppText.LabelStrings.djj(), AppText.LabelStrings.djk() };
        lineBuffer276 = new List<string> { AppText.LabelStrings.djl(), AppText.LabelStrings.djm() };
        lineBuffer277 = new List<string> { AppText.LabelStrings.djn(), AppText.LabelStrings.djo() };
        lineBuffer278 = new List<string> { AppText.LabelStrings.djp(), AppText.LabelStrings.djq() };
        lineBuffer279 = new List<string> { AppText.LabelStrings.djr(), AppText.LabelStrings.djs() };
        lineBuffer280 = new List<string> { AppText.LabelStrings.djt(), AppText.LabelStrings.dju() };
        lineBuffer281 = new List<string> { AppText.LabelStrings.djv(), AppText.LabelStrings.djw() };
        lineBuffer282 = new List<string> { AppText.LabelStrings.djx(), AppText.LabelStrings.djy() };
        lineBuffer283 = new List<string> { AppText.LabelStrings.djz(), AppText.LabelStrings.dka() };
        lineBuffer284 = new List<string> { AppText.LabelStrings.dkb(), AppText.LabelStrings.dkc() };
        lineBuffer285 = new List<string> { AppText.LabelStrings.dkd(), AppText.LabelStrings.dke() };
        lineBuffer286 = new List<string> { AppText.LabelStrings.dkf(), AppText.LabelStrings.dkg() };
        // This repeats the dbg/dbh pair of lineBuffer145 under a new field number.
        lineBuffer287 = new List<string> { AppText.LabelStrings.dbg(), AppText.LabelStrings.dbh() };
        // lineBuffer288 and lineBuffer293 both repeat the ddd/dde pair of lineBuffer179.
        // lineBuffer294 uses dki as its right entry, the same as lineBuffer289, but has a
        // different left entry (dko instead of dkh).
        lineBuffer288 = new List<string> { AppText.LabelStrings.ddd(), AppText.LabelStrings.dde() };
        lineBuffer289 = new List<string> { AppText.LabelStrings.dkh(), AppText.LabelStrings.dki() };
        // dkj/dkk appears only here, unlike the fields around it that share an entry with another
        // table.
        lineBuffer290 = new List<string> { AppText.LabelStrings.dkj(), AppText.LabelStrings.dkk() };
        lineBuffer291 = new List<string> { AppText.LabelStrings.dkl(), AppText.LabelStrings.dit() };
        lineBuffer292 = new List<string> { AppText.LabelStrings.dkm(), AppText.LabelStrings.dkn() };
        lineBuffer293 = new List<string> { AppText.LabelStrings.ddd(), AppText.LabelStrings.dde() };
        lineBuffer294 = new List<string> { AppText.LabelStrings.dko(), AppText.LabelStrings.dki() };
        // This is the last assignment. Any lineBuffer field numbered above 295 that exists on this
        // partial class is not set by this constructor.
        lineBuffer295 = new List<string> { AppText.LabelStrings.dkp(), AppText.LabelStrings.dkq() };
    }
}
