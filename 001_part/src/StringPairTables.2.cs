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
        lineBuffer1 = new List<string> { aa.a.crp(), aa.a.crq() };
        lineBuffer2 = new List<string> { aa.a.crr(), aa.a.crs() };
        lineBuffer3 = new List<string> { aa.a.crt(), aa.a.cru() };
        lineBuffer4 = new List<string> { aa.a.crv(), aa.a.crw() };
        lineBuffer5 = new List<string> { aa.a.crx(), aa.a.cry() };
        lineBuffer6 = new List<string> { aa.a.crz(), aa.a.csa() };
        lineBuffer7 = new List<string> { aa.a.csb(), aa.a.csc() };
        lineBuffer8 = new List<string> { aa.a.csd(), aa.a.cse() };
        lineBuffer9 = new List<string> { aa.a.csf(), aa.a.csg() };
        lineBuffer10 = new List<string> { aa.a.csh(), aa.a.csi() };
        lineBuffer11 = new List<string> { aa.a.csj(), aa.a.csk() };
        lineBuffer12 = new List<string> { aa.a.csl(), aa.a.csm() };
        // lineBuffer13 and lineBuffer14 are built from the same pair of getters, ccb and csn, and
        // the same pair appears again for lineBuffer57 and lineBuffer58. Each field still gets its
        // own List instance, so changing one list's entries at runtime does not alter the others.
        // Only the text is shared, and only as far as aa.a returns the same string each time.
        lineBuffer13 = new List<string> { aa.a.ccb(), aa.a.csn() };
        lineBuffer14 = new List<string> { aa.a.ccb(), aa.a.csn() };
        lineBuffer15 = new List<string> { aa.a.cso(), aa.a.csp() };
        lineBuffer16 = new List<string> { aa.a.csq(), aa.a.csr() };
        lineBuffer17 = new List<string> { aa.a.css(), aa.a.cst() };
        lineBuffer18 = new List<string> { aa.a.csu(), aa.a.csv() };
        lineBuffer19 = new List<string> { aa.a.csw(), aa.a.csx() };
        lineBuffer20 = new List<string> { aa.a.csy(), aa.a.csz() };
        lineBuffer21 = new List<string> { aa.a.cta(), aa.a.ctb() };
        lineBuffer22 = new List<string> { aa.a.ctc(), aa.a.ctd() };
        lineBuffer23 = new List<string> { aa.a.cte(), aa.a.ctf() };
        lineBuffer24 = new List<string> { aa.a.ctg(), aa.a.cth() };
        lineBuffer25 = new List<string> { aa.a.cti(), aa.a.ctj() };
        lineBuffer26 = new List<string> { aa.a.ctk(), aa.a.ctl() };
        lineBuffer27 = new List<string> { aa.a.ctm(), aa.a.ctn() };
        lineBuffer28 = new List<string> { aa.a.cto(), aa.a.ctp() };
        lineBuffer29 = new List<string> { aa.a.ctq(), aa.a.ctr() };
        lineBuffer30 = new List<string> { aa.a.cts(), aa.a.ctt() };
        lineBuffer31 = new List<string> { aa.a.ctu(), aa.a.ctv() };
        lineBuffer32 = new List<string> { aa.a.ctw(), aa.a.ctx() };
        lineBuffer33 = new List<string> { aa.a.cty(), aa.a.ctz() };
        lineBuffer34 = new List<string> { aa.a.cua(), aa.a.cub() };
        lineBuffer35 = new List<string> { aa.a.cuc(), aa.a.cud() };
        lineBuffer36 = new List<string> { aa.a.cue(), aa.a.cuf() };
        lineBuffer37 = new List<string> { aa.a.cug(), aa.a.cuh() };
        lineBuffer38 = new List<string> { aa.a.cui(), aa.a.cuj() };
        lineBuffer39 = new List<string> { aa.a.cuk(), aa.a.cul() };
        lineBuffer40 = new List<string> { aa.a.cum(), aa.a.cun() };
        lineBuffer41 = new List<string> { aa.a.cuo(), aa.a.cup() };
        lineBuffer42 = new List<string> { aa.a.cuq(), aa.a.cur() };
        lineBuffer43 = new List<string> { aa.a.cus(), aa.a.cut() };
        lineBuffer44 = new List<string> { aa.a.cuu(), aa.a.cuv() };
        lineBuffer45 = new List<string> { aa.a.cuw(), aa.a.cux() };
        lineBuffer46 = new List<string> { aa.a.cuy(), aa.a.cuz() };
        lineBuffer47 = new List<string> { aa.a.cva(), aa.a.cvb() };
        lineBuffer48 = new List<string> { aa.a.cvc(), aa.a.cvd() };
        lineBuffer49 = new List<string> { aa.a.cve(), aa.a.cvf() };
        // lineBuffer50 to lineBuffer52 repeat the getter pairs of lineBuffer45 to lineBuffer47
        // (cuw/cux, cuy/cuz, cva/cvb), and lineBuffer97 and lineBuffer98 repeat cuy/cuz and
        // cva/cvb once more. To change the text of just one of these tables, point that line at
        // different getters rather than editing what aa.a returns, because that would change every
        // table that reads it.
        lineBuffer50 = new List<string> { aa.a.cuw(), aa.a.cux() };
        lineBuffer51 = new List<string> { aa.a.cuy(), aa.a.cuz() };
        lineBuffer52 = new List<string> { aa.a.cva(), aa.a.cvb() };
        lineBuffer53 = new List<string> { aa.a.cvg(), aa.a.cvh() };
        lineBuffer54 = new List<string> { aa.a.cvi(), aa.a.cvj() };
        // lineBuffer55 repeats the csl/csm pair of lineBuffer12, and lineBuffer60 repeats the
        // csh/csi pair of lineBuffer10. Here the same text is placed under two field numbers, so
        // code that reads either field sees identical entries.
        lineBuffer55 = new List<string> { aa.a.csl(), aa.a.csm() };
        lineBuffer56 = new List<string> { aa.a.cvk(), aa.a.cvl() };
        lineBuffer57 = new List<string> { aa.a.ccb(), aa.a.csn() };
        lineBuffer58 = new List<string> { aa.a.ccb(), aa.a.csn() };
        lineBuffer59 = new List<string> { aa.a.cso(), aa.a.csp() };
        lineBuffer60 = new List<string> { aa.a.csh(), aa.a.csi() };
        lineBuffer61 = new List<string> { aa.a.cvm(), aa.a.cvn() };
        lineBuffer62 = new List<string> { aa.a.css(), aa.a.cst() };
        lineBuffer63 = new List<string> { aa.a.cvo(), aa.a.cvp() };
        lineBuffer64 = new List<string> { aa.a.css(), aa.a.cst() };
        // cvq is paired with ctb here, and ctb is also the right entry of lineBuffer21. So the
        // left entries differ (cta versus cvq) while the right entries match. The same cvq/ctb
        // pair is used again for lineBuffer152 and lineBuffer270.
        lineBuffer65 = new List<string> { aa.a.cvq(), aa.a.ctb() };
        lineBuffer66 = new List<string> { aa.a.cvr(), aa.a.cvs() };
        lineBuffer67 = new List<string> { aa.a.ctc(), aa.a.ctd() };
        // Both entries of this pair come from the same getter cvt, so index 0 and index 1 hold the
        // same text. Code that tells the two entries apart by content instead of by position
        // cannot distinguish them here. The same applies to lineBuffer81, which uses cwq twice.
        lineBuffer68 = new List<string> { aa.a.cvt(), aa.a.cvt() };
        lineBuffer69 = new List<string> { aa.a.cso(), aa.a.csp() };
        lineBuffer70 = new List<string> { aa.a.cvu(), aa.a.cvv() };
        lineBuffer71 = new List<string> { aa.a.cvw(), aa.a.cvx() };
        lineBuffer72 = new List<string> { aa.a.cvy(), aa.a.cvz() };
        lineBuffer73 = new List<string> { aa.a.cwa(), aa.a.cwb() };
        lineBuffer74 = new List<string> { aa.a.cwc(), aa.a.cwd() };
        lineBuffer75 = new List<string> { aa.a.cwe(), aa.a.cwf() };
        lineBuffer76 = new List<string> { aa.a.cwg(), aa.a.cwh() };
        lineBuffer77 = new List<string> { aa.a.cwi(), aa.a.cwj() };
        lineBuffer78 = new List<string> { aa.a.cwk(), aa.a.cwl() };
        lineBuffer79 = new List<string> { aa.a.cwm(), aa.a.cwn() };
        lineBuffer80 = new List<string> { aa.a.cwo(), aa.a.cwp() };
        lineBuffer81 = new List<string> { aa.a.cwq(), aa.a.cwq() };
        lineBuffer82 = new List<string> { aa.a.cwr(), aa.a.cws() };
        lineBuffer83 = new List<string> { aa.a.cwt(), aa.a.cwu() };
        lineBuffer84 = new List<string> { aa.a.cwv(), aa.a.cww() };
        lineBuffer85 = new List<string> { aa.a.cwx(), aa.a.cwy() };
        lineBuffer86 = new List<string> { aa.a.cwz(), aa.a.cxa() };
        lineBuffer87 = new List<string> { aa.a.cxb(), aa.a.cxc() };
        lineBuffer88 = new List<string> { aa.a.cxd(), aa.a.cxe() };
        lineBuffer89 = new List<string> { aa.a.cxf(), aa.a.cxg() };
        lineBuffer90 = new List<string> { aa.a.cxh(), aa.a.cxi() };
        lineBuffer91 = new List<string> { aa.a.cxj(), aa.a.cxk() };
        lineBuffer92 = new List<string> { aa.a.cxl(), aa.a.cxm() };
        lineBuffer93 = new List<string> { aa.a.cxn(), aa.a.cxo() };
        lineBuffer94 = new List<string> { aa.a.cxp(), aa.a.cxq() };
        lineBuffer95 = new List<string> { aa.a.cxr(), aa.a.cxs() };
        lineBuffer96 = new List<string> { aa.a.cxt(), aa.a.cxu() };
        lineBuffer97 = new List<string> { aa.a.cuy(), aa.a.cuz() };
        lineBuffer98 = new List<string> { aa.a.cva(), aa.a.cvb() };
        lineBuffer99 = new List<string> { aa.a.cxv(), aa.a.cxw() };
        lineBuffer100 = new List<string> { aa.a.cxx(), aa.a.cxy() };
        lineBuffer101 = new List<string> { aa.a.cxz(), aa.a.cya() };
        lineBuffer102 = new List<string> { aa.a.cyb(), aa.a.cyc() };
        lineBuffer103 = new List<string> { aa.a.cyd(), aa.a.cye() };
        lineBuffer104 = new List<string> { aa.a.cyf(), aa.a.cyg() };
        lineBuffer105 = new List<string> { aa.a.cyh(), aa.a.cyi() };
        lineBuffer106 = new List<string> { aa.a.cyj(), aa.a.cyk() };
        lineBuffer107 = new List<string> { aa.a.cyl(), aa.a.cym() };
        lineBuffer108 = new List<string> { aa.a.cyn(), aa.a.cyo() };
        lineBuffer109 = new List<string> { aa.a.cyp(), aa.a.cyq() };
        lineBuffer110 = new List<string> { aa.a.cyr(), aa.a.cys() };
        lineBuffer111 = new List<string> { aa.a.cyt(), aa.a.cyu() };
        lineBuffer112 = new List<string> { aa.a.cyv(), aa.a.cyw() };
        lineBuffer113 = new List<string> { aa.a.cyx(), aa.a.cyy() };
        lineBuffer114 = new List<string> { aa.a.cyz(), aa.a.cza() };
        lineBuffer115 = new List<string> { aa.a.czb(), aa.a.czc() };
        lineBuffer116 = new List<string> { aa.a.czd(), aa.a.cze() };
        lineBuffer117 = new List<string> { aa.a.czf(), aa.a.czg() };
        lineBuffer118 = new List<string> { aa.a.czh(), aa.a.czi() };
        lineBuffer119 = new List<string> { aa.a.czj(), aa.a.czk() };
        lineBuffer120 = new List<string> { aa.a.czl(), aa.a.czm() };
        lineBuffer121 = new List<string> { aa.a.czn(), aa.a.czo() };
        lineBuffer122 = new List<string> { aa.a.czp(), aa.a.czq() };
        lineBuffer123 = new List<string> { aa.a.czp(), aa.a.czq() };
        lineBuffer124 = new List<string> { aa.a.czr(), aa.a.czs() };
        // czt is paired with cru, which is also the right entry of lineBuffer3, so this list
        // shares its second entry with that table but has a different first entry. lineBuffer177
        // repeats the czt/cru pair exactly.
        lineBuffer125 = new List<string> { aa.a.czt(), aa.a.cru() };
        lineBuffer126 = new List<string> { aa.a.czu(), aa.a.czv() };
        lineBuffer127 = new List<string> { aa.a.czw(), aa.a.czx() };
        lineBuffer128 = new List<string> { aa.a.czy(), aa.a.czz() };
        lineBuffer129 = new List<string> { aa.a.daa(), aa.a.dab() };
        lineBuffer130 = new List<string> { aa.a.dac(), aa.a.dad() };
        lineBuffer131 = new List<string> { aa.a.dae(), aa.a.daf() };
        lineBuffer132 = new List<string> { aa.a.dag(), aa.a.dah() };
        lineBuffer133 = new List<string> { aa.a.dai(), aa.a.daj() };
        lineBuffer134 = new List<string> { aa.a.dak(), aa.a.dal() };
        lineBuffer135 = new List<string> { aa.a.dam(), aa.a.dan() };
        lineBuffer136 = new List<string> { aa.a.dao(), aa.a.dap() };
        lineBuffer137 = new List<string> { aa.a.daq(), aa.a.dar() };
        lineBuffer138 = new List<string> { aa.a.das(), aa.a.dat() };
        lineBuffer139 = new List<string> { aa.a.dau(), aa.a.dav() };
        lineBuffer140 = new List<string> { aa.a.daw(), aa.a.dax() };
        lineBuffer141 = new List<string> { aa.a.day(), aa.a.daz() };
        lineBuffer142 = new List<string> { aa.a.dba(), aa.a.dbb() };
        lineBuffer143 = new List<string> { aa.a.dbc(), aa.a.dbd() };
        lineBuffer144 = new List<string> { aa.a.dbe(), aa.a.dbf() };
        lineBuffer145 = new List<string> { aa.a.dbg(), aa.a.dbh() };
        lineBuffer146 = new List<string> { aa.a.dbi(), aa.a.dbj() };
        lineBuffer147 = new List<string> { aa.a.dbk(), aa.a.dbl() };
        lineBuffer148 = new List<string> { aa.a.dbm(), aa.a.dbn() };
        lineBuffer149 = new List<string> { aa.a.dbo(), aa.a.dbp() };
        lineBuffer150 = new List<string> { aa.a.dbq(), aa.a.dbr() };
        lineBuffer151 = new List<string> { aa.a.dbs(), aa.a.dbt() };
        lineBuffer152 = new List<string> { aa.a.cvq(), aa.a.ctb() };
        lineBuffer153 = new List<string> { aa.a.dbu(), aa.a.dbv() };
        lineBuffer154 = new List<string> { aa.a.dbw(), aa.a.dbx() };
        lineBuffer155 = new List<string> { aa.a.dby(), aa.a.dbz() };
        lineBuffer156 = new List<string> { aa.a.dca(), aa.a.dcb() };
        lineBuffer157 = new List<string> { aa.a.dcc(), aa.a.dcd() };
        lineBuffer158 = new List<string> { aa.a.dce(), aa.a.dcf() };
        lineBuffer159 = new List<string> { aa.a.dcg(), aa.a.dch() };
        lineBuffer160 = new List<string> { aa.a.dci(), aa.a.dcj() };
        lineBuffer161 = new List<string> { aa.a.dck(), aa.a.dcl() };
        lineBuffer162 = new List<string> { aa.a.dcm(), aa.a.dcn() };
        lineBuffer163 = new List<string> { aa.a.dco(), aa.a.dcp() };
        lineBuffer164 = new List<string> { aa.a.dcq(), aa.a.dcr() };
        lineBuffer165 = new List<string> { aa.a.dcs(), aa.a.dct() };
        lineBuffer166 = new List<string> { aa.a.dcu(), aa.a.dcv() };
        // The right entry here comes from jt, a getter that does not follow the three-letter
        // sequence used by its neighbours. Its text therefore comes from elsewhere in aa.a and is
        // not the next entry in order after dcw.
        lineBuffer167 = new List<string> { aa.a.dcw(), aa.a.jt() };
        // lineBuffer168 to lineBuffer174 use the same getter pairs as lineBuffer137 to
        // lineBuffer142, in a different order (dba/dbb, day/daz, dao/dap, then daq through daw).
        // lineBuffer259 to lineBuffer262 repeat daq/dar to daw/dax again. Each table keeps the
        // order of its own two entries, and only the field it is stored under changes.
        lineBuffer168 = new List<string> { aa.a.dba(), aa.a.dbb() };
        lineBuffer169 = new List<string> { aa.a.day(), aa.a.daz() };
        lineBuffer170 = new List<string> { aa.a.dao(), aa.a.dap() };
        lineBuffer171 = new List<string> { aa.a.daq(), aa.a.dar() };
        lineBuffer172 = new List<string> { aa.a.das(), aa.a.dat() };
        lineBuffer173 = new List<string> { aa.a.dau(), aa.a.dav() };
        lineBuffer174 = new List<string> { aa.a.daw(), aa.a.dax() };
        lineBuffer175 = new List<string> { aa.a.dcx(), aa.a.dcy() };
        lineBuffer176 = new List<string> { aa.a.dcz(), aa.a.dda() };
        lineBuffer177 = new List<string> { aa.a.czt(), aa.a.cru() };
        lineBuffer178 = new List<string> { aa.a.ddb(), aa.a.ddc() };
        lineBuffer179 = new List<string> { aa.a.ddd(), aa.a.dde() };
        lineBuffer180 = new List<string> { aa.a.ddf(), aa.a.ddg() };
        lineBuffer181 = new List<string> { aa.a.ddh(), aa.a.ddi() };
        lineBuffer182 = new List<string> { aa.a.ddj(), aa.a.ddk() };
        lineBuffer183 = new List<string> { aa.a.ddl(), aa.a.ddm() };
        lineBuffer184 = new List<string> { aa.a.ddn(), aa.a.ddo() };
        lineBuffer185 = new List<string> { aa.a.ddp(), aa.a.ddq() };
        lineBuffer186 = new List<string> { aa.a.ddr(), aa.a.dds() };
        lineBuffer187 = new List<string> { aa.a.ddt(), aa.a.ddu() };
        lineBuffer188 = new List<string> { aa.a.ddv(), aa.a.ddw() };
        lineBuffer189 = new List<string> { aa.a.ddx(), aa.a.ddy() };
        lineBuffer190 = new List<string> { aa.a.ddz(), aa.a.dea() };
        lineBuffer191 = new List<string> { aa.a.deb(), aa.a.dec() };
        lineBuffer192 = new List<string> { aa.a.ded(), aa.a.dee() };
        lineBuffer193 = new List<string> { aa.a.def(), aa.a.deg() };
        lineBuffer194 = new List<string> { aa.a.deh(), aa.a.dei() };
        lineBuffer195 = new List<string> { aa.a.dej(), aa.a.dek() };
        // lineBuffer196 and lineBuffer197 repeat the ded/dee and def/deg pairs of lineBuffer192
        // and lineBuffer193, and lineBuffer200 and lineBuffer201 repeat them a third time. These
        // six fields hold only two distinct pairs of text.
        lineBuffer196 = new List<string> { aa.a.ded(), aa.a.dee() };
        lineBuffer197 = new List<string> { aa.a.def(), aa.a.deg() };
        lineBuffer198 = new List<string> { aa.a.del(), aa.a.dem() };
        lineBuffer199 = new List<string> { aa.a.den(), aa.a.deo() };
        lineBuffer200 = new List<string> { aa.a.ded(), aa.a.dee() };
        lineBuffer201 = new List<string> { aa.a.def(), aa.a.deg() };
        lineBuffer202 = new List<string> { aa.a.dep(), aa.a.deq() };
        lineBuffer203 = new List<string> { aa.a.der(), aa.a.des() };
        lineBuffer204 = new List<string> { aa.a.det(), aa.a.deu() };
        lineBuffer205 = new List<string> { aa.a.dev(), aa.a.dew() };
        lineBuffer206 = new List<string> { aa.a.dex(), aa.a.dey() };
        lineBuffer207 = new List<string> { aa.a.dez(), aa.a.dfa() };
        lineBuffer208 = new List<string> { aa.a.dfb(), aa.a.dfc() };
        lineBuffer209 = new List<string> { aa.a.dfd(), aa.a.dfe() };
        lineBuffer210 = new List<string> { aa.a.dff(), aa.a.dfg() };
        lineBuffer211 = new List<string> { aa.a.dfh(), aa.a.dfi() };
        lineBuffer212 = new List<string> { aa.a.dfj(), aa.a.dfk() };
        lineBuffer213 = new List<string> { aa.a.dfl(), aa.a.dfm() };
        lineBuffer214 = new List<string> { aa.a.dfn(), aa.a.dfo() };
        lineBuffer215 = new List<string> { aa.a.dfp(), aa.a.dfq() };
        lineBuffer216 = new List<string> { aa.a.dfr(), aa.a.dfs() };
        lineBuffer217 = new List<string> { aa.a.dft(), aa.a.dfu() };
        lineBuffer218 = new List<string> { aa.a.dfv(), aa.a.dfw() };
        lineBuffer219 = new List<string> { aa.a.dfx(), aa.a.dfy() };
        lineBuffer220 = new List<string> { aa.a.dfz(), aa.a.dga() };
        lineBuffer221 = new List<string> { aa.a.dgb(), aa.a.dgc() };
        lineBuffer222 = new List<string> { aa.a.dgd(), aa.a.dge() };
        lineBuffer223 = new List<string> { aa.a.dgf(), aa.a.dgg() };
        lineBuffer224 = new List<string> { aa.a.cyv(), aa.a.cyw() };
        lineBuffer225 = new List<string> { aa.a.dgh(), aa.a.dgi() };
        lineBuffer226 = new List<string> { aa.a.dgj(), aa.a.dgk() };
        lineBuffer227 = new List<string> { aa.a.dgl(), aa.a.dgm() };
        lineBuffer228 = new List<string> { aa.a.dgn(), aa.a.dgo() };
        lineBuffer229 = new List<string> { aa.a.dgp(), aa.a.dgq() };
        lineBuffer230 = new List<string> { aa.a.dgr(), aa.a.dgs() };
        lineBuffer231 = new List<string> { aa.a.dgt(), aa.a.dgu() };
        lineBuffer232 = new List<string> { aa.a.dgv(), aa.a.dgw() };
        lineBuffer233 = new List<string> { aa.a.dgx(), aa.a.dgy() };
        lineBuffer234 = new List<string> { aa.a.dgz(), aa.a.dha() };
        lineBuffer235 = new List<string> { aa.a.dhb(), aa.a.dhc() };
        lineBuffer236 = new List<string> { aa.a.dhd(), aa.a.dhe() };
        lineBuffer237 = new List<string> { aa.a.dhf(), aa.a.dhg() };
        lineBuffer238 = new List<string> { aa.a.dhh(), aa.a.dhi() };
        lineBuffer239 = new List<string> { aa.a.dhj(), aa.a.dhk() };
        lineBuffer240 = new List<string> { aa.a.dhl(), aa.a.dhm() };
        lineBuffer241 = new List<string> { aa.a.dhn(), aa.a.dho() };
        lineBuffer242 = new List<string> { aa.a.dhp(), aa.a.dhq() };
        lineBuffer243 = new List<string> { aa.a.dhr(), aa.a.dhs() };
        lineBuffer244 = new List<string> { aa.a.dht(), aa.a.dhu() };
        lineBuffer245 = new List<string> { aa.a.dhv(), aa.a.dhw() };
        lineBuffer246 = new List<string> { aa.a.dhx(), aa.a.dhy() };
        lineBuffer247 = new List<string> { aa.a.dhz(), aa.a.dia() };
        lineBuffer248 = new List<string> { aa.a.dib(), aa.a.dic() };
        lineBuffer249 = new List<string> { aa.a.did(), aa.a.die() };
        lineBuffer250 = new List<string> { aa.a.dif(), aa.a.dig() };
        lineBuffer251 = new List<string> { aa.a.dih(), aa.a.dii() };
        lineBuffer252 = new List<string> { aa.a.dij(), aa.a.dik() };
        lineBuffer253 = new List<string> { aa.a.dil(), aa.a.dim() };
        lineBuffer254 = new List<string> { aa.a.din(), aa.a.dio() };
        lineBuffer255 = new List<string> { aa.a.dip(), aa.a.diq() };
        lineBuffer256 = new List<string> { aa.a.dir(), aa.a.dis() };
        // dba is paired here with dit instead of dbb. This list shares its first entry with
        // lineBuffer142 and lineBuffer168, and shares dit as its second entry with lineBuffer291,
        // which has dkl as its first entry.
        lineBuffer257 = new List<string> { aa.a.dba(), aa.a.dit() };
        lineBuffer258 = new List<string> { aa.a.diu(), aa.a.div() };
        lineBuffer259 = new List<string> { aa.a.daq(), aa.a.dar() };
        lineBuffer260 = new List<string> { aa.a.das(), aa.a.dat() };
        lineBuffer261 = new List<string> { aa.a.dau(), aa.a.dav() };
        lineBuffer262 = new List<string> { aa.a.daw(), aa.a.dax() };
        lineBuffer263 = new List<string> { aa.a.diw(), aa.a.dix() };
        lineBuffer264 = new List<string> { aa.a.ddj(), aa.a.ddk() };
        lineBuffer265 = new List<string> { aa.a.dbi(), aa.a.dbj() };
        lineBuffer266 = new List<string> { aa.a.diy(), aa.a.diz() };
        lineBuffer267 = new List<string> { aa.a.dja(), aa.a.djb() };
        lineBuffer268 = new List<string> { aa.a.dbo(), aa.a.dbp() };
        lineBuffer269 = new List<string> { aa.a.djc(), aa.a.djd() };
        lineBuffer270 = new List<string> { aa.a.cvq(), aa.a.ctb() };
        lineBuffer271 = new List<string> { aa.a.dbu(), aa.a.dbv() };
        lineBuffer272 = new List<string> { aa.a.dje(), aa.a.djf() };
        lineBuffer273 = new List<string> { aa.a.djg(), aa.a.djh() };
        // dca is paired with dji here, while lineBuffer156 pairs dca with dcb. The first entry is
        // the same and the second is different.
        lineBuffer274 = new List<string> { aa.a.dca(), aa.a.dji() };
        lineBuffer275 = new List<string> { aa.a.djj(), aa.a.djk() };
        lineBuffer276 = new List<string> { aa.a.djl(), aa.a.djm() };
        lineBuffer277 = new List<string> { aa.a.djn(), aa.a.djo() };
        lineBuffer278 = new List<string> { aa.a.djp(), aa.a.djq() };
        lineBuffer279 = new List<string> { aa.a.djr(), aa.a.djs() };
        lineBuffer280 = new List<string> { aa.a.djt(), aa.a.dju() };
        lineBuffer281 = new List<string> { aa.a.djv(), aa.a.djw() };
        lineBuffer282 = new List<string> { aa.a.djx(), aa.a.djy() };
        lineBuffer283 = new List<string> { aa.a.djz(), aa.a.dka() };
        lineBuffer284 = new List<string> { aa.a.dkb(), aa.a.dkc() };
        lineBuffer285 = new List<string> { aa.a.dkd(), aa.a.dke() };
        lineBuffer286 = new List<string> { aa.a.dkf(), aa.a.dkg() };
        lineBuffer287 = new List<string> { aa.a.dbg(), aa.a.dbh() };
        // lineBuffer288 and lineBuffer293 both repeat the ddd/dde pair of lineBuffer179.
        // lineBuffer294 uses dki as its right entry, the same as lineBuffer289, but has a
        // different left entry (dko instead of dkh).
        lineBuffer288 = new List<string> { aa.a.ddd(), aa.a.dde() };
        lineBuffer289 = new List<string> { aa.a.dkh(), aa.a.dki() };
        lineBuffer290 = new List<string> { aa.a.dkj(), aa.a.dkk() };
        lineBuffer291 = new List<string> { aa.a.dkl(), aa.a.dit() };
        lineBuffer292 = new List<string> { aa.a.dkm(), aa.a.dkn() };
        lineBuffer293 = new List<string> { aa.a.ddd(), aa.a.dde() };
        lineBuffer294 = new List<string> { aa.a.dko(), aa.a.dki() };
        // This is the last assignment. Any lineBuffer field numbered above 295 that exists on this
        // partial class is not set by this constructor.
        lineBuffer295 = new List<string> { aa.a.dkp(), aa.a.dkq() };
    }
}
