/*
 * Builds an NFC-e submission (model 65, version 4.00) from a stored receipt, its items, its
 * payments and the issuer record. GeraNfce first calls CarregaProdutos, which walks the items once
 * or more. On each pass it spreads the receipt discount and surcharge, computes ICMS, PIS, COFINS,
 * IBS and CBS per item, and adds everything into the total fields. GeraNfce then calls
 * CarregaPagamentos, which adds the payments into pagTotal. Only after both calls does the object
 * initializer read those fields for the invoice totals and the change. That order is required,
 * because every product pass sets pagTotal back to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DBNfce;
using Unimake.Business.DFe.Xml.NFe;
using Unimake.Business.DFe.Servicos;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace PelmeNo
{
    /// <summary>
    /// An instance is bound to one receipt. Its double fields are running totals that
    /// CarregaProdutos and CarregaPagamentos fill, and GeraNfce reads them. Building the invoice
    /// rewrites the TOTAL of each TSLV011 in the list it was given, and it may reorder that list.
    /// </summary>
    public class Nfce
    {
        #region variaveis
        /// <summary>
        /// Sum of the gross item values (quantity × unit price, rounded to cents), before discount
        /// and surcharge.
        /// </summary>
        private double totalVenda;
        /// <summary>
        /// Sum of the discounts actually placed on items. Only positive item discounts are added.
        /// </summary>
        private double vDesc;
        /// <summary>
        /// Sum of the per-item surcharges, including the leftover that is folded into the last
        /// item.
        /// </summary>
        private double vAcre;
        /// <summary>
        /// Receipt discount percentage as a fraction, e.g. PORDES 10 becomes 0.10. Zero turns off
        /// the proportional spread.
        /// </summary>
        private double pordes;
        /// <summary>
        /// Discount still waiting to be placed during the current pass. It starts at descontoTotal
        /// and shrinks item by item.
        /// </summary>
        private double desconto;
        /// <summary>
        /// The receipt discount as loaded. Each pass restores desconto from it, so an abandoned
        /// pass leaves no trace.
        /// </summary>
        private double descontoTotal;
        /// <summary>
        /// Receipt surcharge percentage as a fraction, e.g. PORACRE 5 becomes 0.05.
        /// </summary>
        private double poracre;
        /// <summary>
        /// Surcharge still waiting to be placed during the current pass. It is restored from
        /// cupom.ACRESCIM at the start of every pass.
        /// </summary>
        private double acrescim;
        /// <summary>
        /// Sum of item ICMS values, only for the CSTs that compute ICMS (00, 10, 20, 90).
        /// </summary>
        private double vIcmsTotal;
        /// <summary>
        /// Sum of item ICMS bases for the same CSTs as vIcmsTotal.
        /// </summary>
        private double vBcTotal;
        /// <summary>
        /// Sum of the items' QBCMONORET values.
        /// </summary>
        private double qbcMonoRet = 0d;
        /// <summary>
        /// Sum of the items' VICMSMONORET values.
        /// </summary>
        private double vicmsMonoRet = 0d;
        /// <summary>
        /// Sum of payment values, used for the change. Each product pass sets it to zero, so
        /// payments must be loaded after the products.
        /// </summary>
        private double pagTotal;
        /// <summary>
        /// PIS total. It leaves out the items whose CSTPIS is 04 to 09.
        /// </summary>
        private double vPisTotal = 0d;
        /// <summary>
        /// COFINS total, with the same CSTPIS exclusions as PIS.
        /// </summary>
        private double vCofTotal = 0d;

        /// <summary>
        /// Batch id written to IdLote.
        /// </summary>
        private int lote;
        /// <summary>
        /// Invoice series, used both in the access key and in Ide.
        /// </summary>
        private int serie;

        /// <summary>
        /// The receipt header. It supplies the number, discount and surcharge settings, the net
        /// value, the customer and the CPF/CNPJ.
        /// </summary>
        private TSLV010 cupom;
        /// <summary>
        /// Receipt items. This list is reordered in place when the leftover discount must move to
        /// another item.
        /// </summary>
        private List<TSLV011> produtos;
        /// <summary>
        /// Split payments. When the list is empty, the whole net value is charged to the receipt's
        /// single payment form.
        /// </summary>
        private List<TSLV010B> pagamentos;
        /// <summary>
        /// Issuer record. CODUF, CODMUN and CRT are parsed as integers, so they must hold numeric
        /// text.
        /// </summary>
        private TSC008A empresa;

        //IBS/CBS
        private double vBcIbsCbs;
        /// <summary>
        /// Sum of the municipal IBS values over all items.
        /// </summary>
        private double vIbsMunTotal;
        /// <summary>
        /// Sum of the CBS values over all items.
        /// </summary>
        private double vCbsTotal;
        /// <summary>
        /// Sum of the state IBS values over all items.
        /// </summary>
        private double vIbsUfTotal;
        #endregion

        /// <summary>
        /// Only copies the inputs and prepares the fractions. No totals are computed here, because
        /// CarregaProdutos starts each pass from zero.
        /// </summary>
        public Nfce(TSLV010 cupom, List<TSLV011> produtos, List<TSLV010B> pagamentos, TSC008A empresa, int lote, int serie)
        {
            this.cupom = cupom;
            this.produtos = produtos;
            this.pagamentos = pagamentos;
            this.empresa = empresa;
            this.lote = lote;
            this.serie = serie;
            //inicializar totais
            totalVenda = 0d;
            vDesc = 0d;
            vAcre = 0d;
            // The stored percentage is divided by 100, so 12.5 becomes 0.125 for multiplying
            // against item values.
            pordes = cupom.PORDES == 0d ? 0d : cupom.PORDES / 100;
            // Kept apart from desconto so every restart of CarregaProdutos can begin again from
            // the full receipt discount.
            descontoTotal = cupom.DESCONTO;
            desconto = cupom.DESCONTO;
            // Same conversion as pordes, applied to the surcharge percentage.
            poracre = cupom.PORACRE == 0d ? 0d : cupom.PORACRE / 100;
            acrescim = cupom.ACRESCIM;
            vIcmsTotal = 0d;
            vBcTotal = 0d;
            qbcMonoRet = 0d;
            vicmsMonoRet = 0d;
            pagTotal = 0d;
        }

        /// <summary>
        /// Returns a submission that holds one NFC-e. The items and payments are built first,
        /// because the totals in the initializer come from fields those two calls fill. The
        /// recipient is added last, after the initializer.
        /// </summary>
        public EnviNFe GeraNfce()
        {
            // Must run before CarregaPagamentos. It sets pagTotal to zero on every pass, and it
            // sets vDesc, vAcre and the tax totals that the Total block reads below.
            List<Det> detList = CarregaProdutos();
            // Fills pagTotal, which VTroco below reads.
            List<DetPag> detPags = CarregaPagamentos();

            // The numeric code is 0 to 99999998, because Next's upper bound is exclusive. It is
            // padded to 8 digits, e.g. 4521 becomes "00004521".
            Random random = new Random();
            // The same number goes into the access key and, as cNF, into Ide, so the key and the
            // document agree.
            int numeroAleatorio = random.Next(0, 99999999);
            string cNF = numeroAleatorio.ToString("00000000");

            // The state code comes from empresa.CODUF, as CUF below, and model 65 is fixed here.
            // The check digit is computed by GerarChaveNFe.
            string chaveNFe = ChaveUtils.GerarChaveNFe(int.Parse(empresa.CODUF), //UF emitente
                                     DateTime.Now, //AAMM
                                     empresa.EMPCNPJ, //CNPJ emitente
                                     (int)ModeloDFe.NFCe, //65-NFCe
                                     serie, //Série
                                     int.Parse(cupom.CUPOM), //Nº da nota
                                     (int)TipoEmissao.Normal, //tipo emissão normal
                                     numeroAleatorio //Código numérico aleatório
                                                    //DV será calculado internamente
                                     );

            // IndSinc = Sim asks for synchronous processing of the batch. TpAmb below is fixed to
            // production.
            EnviNFe enviNFe = new EnviNFe
            {
                Versao = "4.00",
                IdLote = lote.ToString(),
                IndSinc = SimNao.Sim,
                NFe = new List<NFe>
                {
                    new NFe
                    {
                        // The Id is "NFe" followed by the 44-digit key. VNF in the totals is
                        // copied from cupom.LIQUIDO and is not recomputed from the items, while
                        // VProd, VDesc and VOutro are the sums gathered by CarregaProdutos.
                        InfNFeField = new InfNFe
                        {
                            Versao = "4.00",
                            Id = "NFe" + chaveNFe,
                            Ide = new Ide
                            {
                                CUF = (UFBrasil)int.Parse(empresa.CODUF),
                                NatOp = "VENDAS",
                                Mod = ModeloDFe.NFCe,
                                Serie = serie,
                                NNF = int.Parse(cupom.CUPOM),
                                DhEmi = DateTime.Now,
                                DhSaiEnt = DateTime.Now,
                                TpNF = TipoOperacao.Saida,
                                IdDest = DestinoOperacao.OperacaoInterna,
                                CMunFG = int.Parse(empresa.CODMUN),
                                TpImp = FormatoImpressaoDANFE.NFCe,
                                TpEmis = TipoEmissao.Normal,
                                TpAmb = TipoAmbiente.Producao,
                                FinNFe = FinalidadeNFe.Normal,
                                IndFinal = SimNao.Sim,
                                IndPres = IndicadorPresenca.OperacaoPresencial,
                                ProcEmi = ProcessoEmissao.AplicativoContribuinte,
                                VerProc = "Tsl 2.0",
                                CNF = cNF,
                            },
                            Emit = new Emit
                            {
                                CNPJ = empresa.EMPCNPJ,
                                XNome = TextoFiscal.LimparParaNFe(empresa.EMPNOM),
                                XFant = TextoFiscal.LimparParaNFe(empresa.EMPNOM),
                                EnderEmit = new EnderEmit
                                {
                                    XLgr = TextoFiscal.LimparParaNFe(empresa.EMPEND),
                                    Nro = TextoFiscal.LimparParaNFe(empresa.EMPNUM),
                                    XBairro = TextoFiscal.LimparParaNFe(empresa.EMPBAI),
                                    CMun = int.Parse(empresa.CODMUN),
                                    XMun = TextoFiscal.LimparParaNFe(empresa.EMPCIDAD),
                                    UF = (UFBrasil)int.Parse(empresa.CODUF),
                                    CEP = empresa.EMPCEP,
                                    Fone = ""
                                },
                                IE = empresa.EMPIE.Replace(".", "").Trim(),
                                IM = "",
                                CNAE = "",
                                CRT = (CRT)int.Parse(empresa.CRT),
                            },
                            Det = detList,
                            Total = new Total
                            {
                                ICMSTot = new ICMSTot
                                {
                                    VBC = vBcTotal,
                                    VICMS = vIcmsTotal,
                                    VICMSDeson = 0.00,
                                    VFCP = 0.00,
                                    VBCST = 0.00,
                                    VST = 0.00,
                                    VFCPST = 0.00,
                                    VFCPSTRet = 0.00,
                                    VProd = totalVenda,
                                    VFrete = 0.00,
                                    VSeg = 0.00,
                                    VDesc = vDesc,
                                    VII = 0.00,
                                    VIPI = cupom.VIPI,
                                    VIPIDevol = 0.00,
                                    VPIS = vPisTotal,
                                    VCOFINS = vCofTotal,
                                    VOutro = vAcre,
                                    VNF = cupom.LIQUIDO,
                                    VTotTrib = cupom.VIBPT,
                                    QBCMonoRet = qbcMonoRet,
                                    VICMSMonoRet = vicmsMonoRet,
                                },
                                IBSCBSTot = new IBSCBSTot
                                {
                                    GCBS = new GCBSTot
                                    {
                                        VCBS = vCbsTotal,
                                    },
                                    GIBS = new GIBSTot
                                    {
                                        GIBSMun = new GIBSMunTot
                                        {
                                            VIBSMun = vIbsMunTotal
                                        },
                                        GIBSUF = new GIBSUFTot
                                        {
                                            VIBSUF = vIbsUfTotal
                                        },
                                        VIBS = Math.Round(vIbsMunTotal + vIbsUfTotal, 2)
                                    },
                                    VBCIBSCBS = vBcIbsCbs
                                }
                            },
                            Transp = new Transp
                            {
                                ModFrete = ModalidadeFrete.SemOcorrenciaTransporte
                            },
                            Pag = new Pag
                            {
                                DetPag = detPags,
                                VTroco = pagTotal - cupom.LIQUIDO
                            }
                        }
                    }
                }
            };

            //VERIFICA SE HÁ CONSUMIDOR INFORMADO
            if (DBNfce.CMD_TSL.BuscarConsumidor() != cupom.CODCLI)
            {
                //buscar dados do consumidor
                TSLC001 cliente = DBNfce.CMD_TSLC001.BuscarCliente(cupom.CODCLI);
                //fisico
                if (cliente.PESSOA == "FÍSICA" && cliente.CLICPF.Length > 0)
                {
                    // A natural person is named only when the customer record has a CPF. XNome is
                    // passed as stored here.
                    enviNFe.NFe[0].InfNFeField.Dest = new Dest
                    {
                        IndIEDest = IndicadorIEDestinatario.NaoContribuinte,
                        XNome = cliente.CLINOM,
                        CPF = cliente.CLICPF
                    };
                }
                //juridico
                else if (cliente.PESSOA == "JURÍDICA" && cliente.CLICGC.Length > 0)
                {
                    // A company is named only when a CNPJ exists. Any other PESSOA value, or an
                    // empty document, leaves Dest unset.
                    enviNFe.NFe[0].InfNFeField.Dest = new Dest
                    {
                        IndIEDest = IndicadorIEDestinatario.NaoContribuinte,
                        XNome = TextoFiscal.LimparParaNFe(cliente.CLINOM),
                        CNPJ = cliente.CLICGC
                    };
                }

                // An address is written only when a recipient was created and every address field
                // is non-empty. A partial address is left out entirely.
                if (enviNFe.NFe[0].InfNFeField.Dest != null && cliente.CLIEND.Length > 0 && cliente.NUMERO.Length > 0 && cliente.CLIBAI.Length > 0 && cliente.SEQMUN.Length > 0 && cliente.CLICID.Length > 0 && cliente.CLICEP.Length > 0)
                {
                    // The state and municipality codes are looked up from the customer's SEQMUN
                    // and are not stored on the customer itself.
                    int ufCliente = DBNfce.CMD_TSLC001.BuscarUFCliente(cliente.SEQMUN);
                    int munCliente = DBNfce.CMD_TSLC001.BuscarMunCliente(cliente.SEQMUN);

                    // Nro and CEP are copied as stored, while street, district and city go through
                    // LimparParaNFe.
                    enviNFe.NFe[0].InfNFeField.Dest.EnderDest = new EnderDest
                    {
                        XLgr = TextoFiscal.LimparParaNFe(cliente.CLIEND),
                        Nro = cliente.NUMERO,
                        XBairro = TextoFiscal.LimparParaNFe(cliente.CLIBAI),
                        CMun = munCliente,
                        XMun = TextoFiscal.LimparParaNFe(cliente.CLICID),
                        UF = (UFBrasil)ufCliente,
                        CEP = cliente.CLICEP
                    };
                }
            }
            else
            {
                //fisico
                if (cupom.CPF.Length == 11)
                {
                    // On the default consumer, the document typed on the receipt decides the
                    // recipient. 11 digits is taken as a CPF.
                    enviNFe.NFe[0].InfNFeField.Dest = new Dest
                    {
                        CPF = cupom.CPF,
                        IndIEDest = IndicadorIEDestinatario.NaoContribuinte
                    };
                }
                //juridico
                else if (cupom.CPF.Length == 14)
                {
                    // 14 characters is taken as a CNPJ. Any other length, including empty, leaves
                    // the invoice without a recipient.
                    enviNFe.NFe[0].InfNFeField.Dest = new Dest
                    {
                        CNPJ = cupom.CPF,
                        IndIEDest = IndicadorIEDestinatario.NaoContribuinte
                    };
                }
            }

            // Only the object is returned. Nothing here signs, sends or prints it.
            return enviNFe;
        }

        /// <summary>
        /// Builds one Det per receipt item and fills the invoice totals. It spreads the receipt's
        /// percentage discount and surcharge across the items. The last item takes whatever is left
        /// over. If the leftover discount would not fit on the last item, the item list is
        /// reordered and the whole pass runs again, or, when no single item can take it, the pass
        /// runs again and spreads it over the items.
        /// </summary>
        private List<Det> CarregaProdutos()
        {
            // Holds the Det list from the pass that finally completes. Each restart replaces it.
            List<Det> dets;
            // Set only when the last item triggers a restart (a reorder or a spread). It is
            // cleared once the last item is handled without one, which ends the do-while.
            bool novaIteracao = false;
            // The stored TOTALs, before a pass overwrites them, so a restarted pass finds each item's
            // own discount again.
            Dictionary<TSLV011, double> totais = produtos.ToDictionary(p => p, p => p.TOTAL);
            // A remainder of the receipt discount that no single item could take. The next pass
            // spreads it over the items in order, each keeping a cent of its value.
            long sobraDez = 0;

            // Every pass starts from zero and from the full receipt discount and surcharge, so a
            // restarted pass does not count values from the pass that was abandoned.
            do
            {
                //Zerando totais
                totalVenda = 0d;
                // Every total below is set to zero, so a restart does not add the abandoned pass's
                // values twice.
                vDesc = 0d;
                vAcre = 0d;
                vIcmsTotal = 0d;
                vBcTotal = 0d;
                qbcMonoRet = 0d;
                vicmsMonoRet = 0d;
                // pagTotal is zeroed here too, which is why GeraNfce loads payments only after
                // this method returns.
                pagTotal = 0d;
                // The full receipt discount is restored for the pass, e.g. 5.00 even if the
                // previous pass had already placed 4.80.
                desconto = descontoTotal;
                acrescim = cupom.ACRESCIM;
                vPisTotal = 0d;
                vCofTotal = 0d;
                //Zerando IBS/CBS
                vBcIbsCbs = 0d; vCbsTotal = 0d; vIbsMunTotal = 0d; vIbsUfTotal = 0d;
                // A per-pass copy of the remainder, so the items consume sobraPassoDez while
                // sobraDez keeps the amount that decided the restart.
                long sobraPassoDez = sobraDez;

                dets = new List<Det>();

                // Items are read in the current list order. After a reorder, the moved item is
                // processed last and takes the leftover discount.
                for (int i = 0; i < produtos.Count; i++)
                {
                    TSLV011 produto = produtos[i];
                    // The catalog record supplies CBENEF and the fuel (ANP/CIDE) data, which the
                    // receipt item does not carry.
                    TSLC003 produtoCadastro = DBNfce.CMD_TSLC003.BuscaProduto(produto.CODPROD);

                    // Item numbers follow the list order of this pass, so a reorder renumbers the
                    // items.
                    int nDet = i + 1;
                    // The first character of CST is the goods origin and the rest is the tax code.
                    // "060" gives origin 0 and CST "60", and "0102" gives origin 0 and CSOSN
                    // "102". An empty CST gives origin 0 and an empty code.
                    int origem = produto.CST.Length > 0 ? int.Parse(produto.CST.Substring(0, 1)) : 0;
                    string cst = produto.CST.Length > 0 ? produto.CST.Substring(1, produto.CST.Length - 1) : "";
                    // These add up on every pass, which is safe only because the pass start sets
                    // them to zero.
                    qbcMonoRet += produto.QBCMONORET;
                    vicmsMonoRet += produto.VICMSMONORET;

                    //Valores que serão rateados pelos itens
                    double vBC_ICMS;
                    double vBC_PISCOF;
                    double vBC_IBSCBS;

                    //Multiplica os valores para evitar erros de aproximação
                    double vProd = produto.QUANT * produto.UNIT;
                    // Money is handled in whole cents as long values to avoid double drift. 3 ×
                    // 2.50 gives 750.
                    long vProdDez = (long)Math.Round(vProd * 100);
                    // The discount still left for this pass, in cents, e.g. 1.00 gives 100.
                    long descontoDez = (long)Math.Round(desconto * 100);
                    // The item's own discount is the gross value minus the TOTAL stored before any
                    // pass. totais keeps that original, because later passes overwrite
                    // produto.TOTAL. For example, 7.50 − 7.00 gives 50 cents.
                    long vDescDez = (long)Math.Round((vProd - totais[produto]) * 100);
                    // The proportional share of the receipt discount. With pordes 0.10 on 7.50 it
                    // is 75 cents.
                    long vDescItemDez = (long)Math.Round((vProd * pordes) * 100);
                    // vProd is brought back from cents, so every later calculation uses the value
                    // rounded to two places.
                    vProd = vProdDez / 100d;
                    long V_DESCITEM_dez = 0;

                    //Ajustes do desconto item
                    if (produto.DESCONTO != 0)
                    {
                        // The item's own discount counts first, and the receipt discount can only
                        // fill what is left of the item's value.
                        V_DESCITEM_dez += vDescDez;
                    }

                    //Distribui o Desconto Total no Cupom
                    if (pordes != 0)
                    {
                        //Verifica se o desconto restante é menor que o calculado, caso seja, subtrai e deixa zerado;
                        if (descontoDez <= 10 && descontoDez + V_DESCITEM_dez > vProdDez)
                        {
                            // When ten cents or fewer remain and they would not fit on top of the
                            // item's own discount, the item is offered all of them. The cap below
                            // still limits them to what the item can take.
                            vDescItemDez = descontoDez;
                        }

                        //Verifica se o desconto calculado é maior que o desconto restante, caso seja, subtrai
                        if (vDescItemDez > descontoDez)
                        {
                            // The share never exceeds what is left. With 25 cents remaining and a
                            // 75-cent share, the item takes 25.
                            vDescItemDez = descontoDez;
                        }

                        //Evirar que o desconto deduzido do produto seja maior que o valor do item
                        if (V_DESCITEM_dez + vDescItemDez > vProdDez)
                        {
                            // The item's total discount never passes its value. An item of 300
                            // cents that already has 280 can take at most 20 more, and one already
                            // at its value takes 0.
                            vDescItemDez = Math.Max(0, vProdDez - V_DESCITEM_dez);
                        }

                        //Acrescenta novo desconto ao acumulado
                        V_DESCITEM_dez += vDescItemDez;
                        // The remainder cannot go negative. desconto mirrors it in currency for
                        // the last-item check below.
                        descontoDez = Math.Max(0, descontoDez - vDescItemDez);
                        desconto = descontoDez / 100d;
                    }

                    //Distribui a sobra que nenhum item comportou sozinho
                    long parteDez = Math.Max(0, Math.Min(sobraPassoDez, vProdDez - V_DESCITEM_dez - 1));
                    V_DESCITEM_dez += parteDez;
                    sobraPassoDez -= parteDez;
                    // Whatever the spread placed is also removed from desconto, so the last item
                    // does not take it again.
                    desconto -= parteDez / 100d;

                    //Le o valor do desconto em decimal
                    double vDescBol = V_DESCITEM_dez / 100d;

                    /*Alterado em 26/04/2023
                     * Ajusta o desconto adequado para ficar menor ou igual ao valor do produto
                     */
                    if (i + 1 >= produtos.Count)
                    {
                        // Only the last item deals with the leftover. Earlier items keep what the
                        // spread gave them.
                        if (desconto != 0)
                        {
                            // The leftover does not fit here, because the item would reach or pass
                            // zero. Another item is searched for instead.
                            if (vDescBol + desconto >= vProd)
                            {
                                // dets[i2] was built from produtos[i2] in this same pass, so the
                                // index picks the matching item to move.
                                for (int i2 = 0; i2 < dets.Count; i2++)
                                {
                                    Prod prodDet = dets[i2].Prod;
                                    double dProd = prodDet.VProd;

                                    // An earlier item can take the leftover if its placed discount
                                    // plus the leftover stays below its gross value.
                                    if (prodDet.VDesc + desconto < dProd)
                                    {
                                        TSLV011 prodD = produtos[i2];

                                        // The chosen item is moved to the end of the list, so on
                                        // the restart it is the last item and receives the
                                        // leftover.
                                        produtos.RemoveAt(i2);
                                        produtos.Add(prodD);

                                        //Reinicia calculos
                                        novaIteracao = true;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // Leaves the for loop at once, so the incomplete dets list of this
                                // pass is discarded by the do-while.
                                if (novaIteracao) { break; }

                                // No single item can take it: a new pass spreads it (once).
                                long restoDez = (long)Math.Round(desconto * 100);
                                // The spread is tried only once, because sobraDez is set only
                                // while it is zero. The restart distributes restoDez cent by cent
                                // through the spread step above.
                                if (sobraDez == 0 && restoDez > 0) { sobraDez = restoDez; novaIteracao = true; break; }
                            }
                            else
                            {
                                // The leftover fits, so it all goes on the last item. Placing 0.25
                                // on an item that already has 0.75 off gives 1.00.
                                long vDescItemDezAjuste = (long)Math.Round(desconto * 100);

                                V_DESCITEM_dez += vDescItemDezAjuste;
                                desconto = 0;
                                vDescBol = V_DESCITEM_dez / 100d;
                            }
                        }

                        // The last item was handled without a restart, so the do-while ends after
                        // this pass.
                        novaIteracao = false;
                    }

                    /*Alterado em 28/08/2023
                     * reescrever o total do produto deduzindo o total de desconto
                    */
                    produto.TOTAL = Math.Round(vProd - vDescBol, 2);

                    //Soma aos totais
                    if (vDescBol > 0) { vDesc += vDescBol; }
                    // VProd of the invoice is this gross sum. Discount and surcharge are reported
                    // apart, in vDesc and vAcre.
                    totalVenda += vProd;

                    //Ratear acresc
                    double vOutro = Math.Round(vProd * poracre, 2);
                    // Each item's surcharge is its rounded proportional share, e.g. 5.01 × 0.05 =
                    // 0.2505 gives 0.25.
                    acrescim -= vOutro;
                    // Any rounding leftover, positive or negative, is folded into the last item's
                    // surcharge. If ACRESCIM is 0.51 and two items got 0.25 each, the last one
                    // gets 0.26.
                    if (i + 1 >= produtos.Count && acrescim != 0) { vOutro += acrescim; acrescim -= vOutro; }
                    vAcre += vOutro;

                    //Calcular ICMS
                    bool icms = cst == "00" || cst == "20" || cst == "90" || cst == "10";
                    // The ICMS base is the item's net TOTAL, cut by REDUCAO percent, and only when
                    // the CST computes ICMS and the rate is positive. For example, TOTAL 100 with
                    // REDUCAO 40 gives a base of 60.
                    vBC_ICMS = icms && produto.ALIICMS > 0d ? produto.REDUCAO > 0d ? produto.TOTAL - (produto.TOTAL * (produto.REDUCAO / 100d)) : produto.TOTAL : 0d;
                    double vICMS_ICMS = 0d;

                    if (icms)
                    {
                        vBC_ICMS = Math.Round(vBC_ICMS, 2);
                        // ICMS is the rounded base × rate. A base of 60 at 18% gives 10.80.
                        vICMS_ICMS = Math.Round(vBC_ICMS * (produto.ALIICMS / 100d), 2);
                        vIcmsTotal += vICMS_ICMS;
                        vBcTotal += vBC_ICMS;
                    }

                    //Calcular PIS COFINS
                    bool pisCofins = produto.CSTPIS == "04" || produto.CSTPIS == "05" || produto.CSTPIS == "06" || produto.CSTPIS == "07" || produto.CSTPIS == "08" || produto.CSTPIS == "09";
                    // The PIS base is the net item TOTAL when a PIS rate exists. Otherwise it is
                    // zero.
                    vBC_PISCOF = produto.PPIS != 0d ? produto.TOTAL : 0d;
                    double vPIS_PISCOF = 0d;

                    if (produto.PPIS != 0d)
                    {
                        if (vBC_ICMS > 0d)
                        {
                            // When ICMS was computed, its value comes off the PIS base. TOTAL 100
                            // with ICMS 18 gives a base of 82.
                            vBC_PISCOF -= vICMS_ICMS;
                        }

                        // 82 at 1.65% is 1.353, which rounds to 1.35.
                        vPIS_PISCOF = Math.Round(vBC_PISCOF * (produto.PPIS / 100d), 2);

                    }
                    // Items with CSTPIS 04 to 09 are written as PISNT below, so their value stays
                    // out of the total.
                    vPisTotal += !pisCofins ? vPIS_PISCOF : 0d;

                    // COFINS follows the same base rule as PIS, using PCOF.
                    double vBC_COFINS = produto.PCOF != 0d ? produto.TOTAL : 0d;
                    double vCOFINS_COFINS = 0d;

                    if (produto.PCOF != 0d)
                    {
                        if (vBC_ICMS > 0d)
                        {
                            // The ICMS value also comes off the COFINS base.
                            vBC_COFINS -= vICMS_ICMS;
                        }

                        vCOFINS_COFINS = Math.Round(vBC_COFINS * (produto.PCOF / 100d), 2);
                    }

                    // The same CSTPIS exclusion as PIS is applied to the COFINS total.
                    vCofTotal += !pisCofins ? vCOFINS_COFINS : 0d;

                    //Calcular IBS CBS
                    double pCBS = produto.ALI_CBS > 0d ? produto.ALI_CBS : 0d;

                    // The effective rate is the rate cut by REDALI percent. ALI_CBS 0.9 with
                    // REDALI_CBS 60 gives 0.36.
                    if (produto.REDALI_CBS > 0)
                    {
                        pCBS = pCBS * (1 - (produto.REDALI_CBS/ 100d));
                    }

                    // Negative rates are treated as zero.
                    double pIBSUF = produto.IBS_UF > 0d ? produto.IBS_UF : 0d;

                    if (produto.REDALI_IBS > 0)
                    {
                        // One reduction, REDALI_IBS, applies to both the state IBS and the
                        // municipal IBS rates.
                        pIBSUF = pIBSUF * (1 - (produto.REDALI_IBS / 100d));
                    }

                    // The municipal IBS rate is read the same way as the state one.
                    double pIBSMun = produto.IBS_MUN > 0d ? produto.IBS_MUN : 0d;

                    if (produto.REDALI_IBS > 0)
                    {
                        // The municipal IBS rate takes the same REDALI_IBS cut as the state IBS
                        // rate.
                        pIBSMun = pIBSMun * (1 - (produto.REDALI_IBS / 100d));
                    }

                    // One shared base, the net item TOTAL, is used when any of the three effective
                    // rates is non-zero.
                    vBC_IBSCBS = pCBS != 0d || pIBSMun != 0d || pIBSUF != 0d ? produto.TOTAL : 0d;
                    vBcIbsCbs += vBC_IBSCBS;

                    double vCBS_CBS = 0d;

                    if (pCBS != 0d)
                    {
                        // Values use the effective rates. The group below reports the nominal
                        // rates, and GRed carries the effective ones when the CST is 200.
                        vCBS_CBS = Math.Round(vBC_IBSCBS * (pCBS / 100d), 2);
                    }

                    vCbsTotal += vCBS_CBS;

                    double vIBSUF_IBS = 0d;

                    if (pIBSUF != 0d)
                    {
                        // The state IBS value is the base × the effective state rate, rounded to
                        // cents.
                        vIBSUF_IBS = Math.Round(vBC_IBSCBS * (pIBSUF / 100d), 2);
                    }

                    vIbsUfTotal += vIBSUF_IBS;

                    double vIBSMUN_IBS = 0d;

                    if (pIBSMun != 0d)
                    {
                        // The municipal IBS value is computed the same way, with the effective
                        // municipal rate.
                        vIBSMUN_IBS = Math.Round(vBC_IBSCBS * (pIBSMun / 100d), 2);
                    }

                    vIbsMunTotal += vIBSMUN_IBS;

                    //Gerar detalhes
                    var detalheProduto = new Det
                    {
                        NItem = nDet,
                        Prod = new Prod
                        {
                            CProd = produto.CODPROD.ToString(),
                            CEAN = "SEM GTIN",
                            XProd = TextoFiscal.LimparParaNFe(produto.DESCRICAO),
                            NCM = produto.NCM,
                            CFOP = produto.CFOP,
                            UCom = produto.UNIDADE,
                            QCom = (decimal)produto.QUANT,
                            VUnCom = (decimal)produto.UNIT,
                            VProd = vProd,
                            CEANTrib = "SEM GTIN",
                            UTrib = produto.UNIDADE,
                            QTrib = (decimal)produto.QUANT,
                            VUnTrib = (decimal)produto.UNIT,
                            IndTot = SimNao.Sim,
                            XPed = "",
                            NItemPed = nDet.ToString(),
                            Comb = new List<Comb>(),
                            VDesc = vDescBol,
                            VOutro = vOutro,
                            CBenef = produtoCadastro.CBENEF,
                        },
                        Imposto = new Imposto
                        {
                            VTotTrib = produto.VIBPT,
                            ICMS = new ICMS(),
                            PIS = new PIS(),
                            COFINS = new COFINS(),
                        }
                    };

                    // A fuel group is added only when the catalog has an ANP code. An empty
                    // description defaults to "GLP", and the consumer's state is the issuer's
                    // state.
                    if (produtoCadastro.CODANP.Length > 0)
                    {
                        var comb = new Comb
                        {
                            CProdANP = produtoCadastro.CODANP,
                            DescANP = TextoFiscal.LimparParaNFe(!string.IsNullOrEmpty(produtoCadastro.DESCANP) ? produtoCadastro.DESCANP : "GLP"),
                            UFCons = (UFBrasil)int.Parse(empresa.CODUF)
                        };

                        // Only this ANP code carries the gas percentages, the VPart value and the
                        // optional CODIF.
                        if (produtoCadastro.CODANP.Trim() == "210203001")
                        {
                            double pGLP = produtoCadastro.PGLP;

                            // When all three percentages are zero, PGLP is sent as 100.
                            if (produtoCadastro.PGLP == 0d && produtoCadastro.PGNI == 0d && produtoCadastro.PGNN == 0d)
                            {
                                pGLP = 100;
                            }

                            comb.PGLP = pGLP;
                            comb.VPart = produtoCadastro.VPART;
                            comb.PGNi = produtoCadastro.PGNI;
                            comb.PGNn = produtoCadastro.PGNN;

                            if (produtoCadastro.CODIF.Length > 0)
                            {
                                comb.CODIF = produtoCadastro.CODIF;
                            }
                        }

                        if (produtoCadastro.ALICIDE > 0)
                        {
                            // CIDE is the gross value × BCCIDE percent × ALICIDE percent, not
                            // rounded. For example, 100 × 50% × 10% gives 5.00.
                            double vCIDE = vProd * (produtoCadastro.BCCIDE / 100d) * (produtoCadastro.ALICIDE / 100d);

                            comb.CIDE = new CIDE()
                            {
                                QBCProd = produtoCadastro.BCCIDE,
                                VAliqProd = produtoCadastro.ALICIDE,
                                VCIDE = vCIDE
                            };
                        }

                        // The list was created empty in the initializer, so each item carries at
                        // most this one fuel entry.
                        detalheProduto.Prod.Comb.Add(comb);
                    }

                    //Monta informações do IBS/CBS
                    detalheProduto.Imposto.IBSCBS = new IBSCBS
                    {
                        CST = produto.CST_CBS,
                        CClassTrib = produto.CCLASSTRIB
                    };

                    // CST 620 gets the monophasic group with the quantity as its base and zero
                    // rates and values. CST 410 gets neither group and keeps only CST and class.
                    if (produto.CST_CBS.Trim() == "620") //IBS/CBS - Combustiveis
                    {
                        detalheProduto.Imposto.IBSCBS.GIBSCBSMono = new GIBSCBSMono()
                        {
                            GMonoRet = new GMonoRet
                            {
                                QBCMonoRet = produto.QUANT,
                                AdRemIBSRet = 0d,
                                VIBSMonoRet = 0d,
                                AdRemCBSRet = 0d,
                                VCBSMonoRet = 0d,
                            },
                            VTotIBSMonoItem = 0d,
                            VTotCBSMonoItem = 0d,
                        };
                    }
                    else if (produto.CST_CBS.Trim() != "410") //IBS/CBS - CBS e IBS normais
                    {
                        // This is the ordinary group for every CST other than 620 and 410. Its
                        // values are those computed above, and VIBS is the sum of the state and
                        // municipal IBS.
                        detalheProduto.Imposto.IBSCBS.GIBSCBS = new GIBSCBS
                        {
                            VBC = vBC_IBSCBS,
                            GIBSMun = new GIBSMun
                            {
                                PIBSMun = produto.IBS_MUN,
                                VIBSMun = vIBSMUN_IBS,
                            },
                            GIBSUF = new GIBSUF
                            {
                                PIBSUF = produto.IBS_UF,
                                VIBSUF = vIBSUF_IBS,
                            },
                            GCBS = new GCBS
                            {
                                PCBS = produto.ALI_CBS,
                                VCBS = vCBS_CBS
                            },
                            VIBS = Math.Round(vIBSUF_IBS + vIBSMUN_IBS, 2)
                        };
                    }

                    // CST 200 is not 620 or 410, so GIBSCBS was created just above and is not null
                    // here.
                    if (produto.CST_CBS.Trim() == "200") //IBS/CBS - Reducao
                    {
                        // Each GRed states the reduction percentage and the effective rate that
                        // was actually applied.
                        detalheProduto.Imposto.IBSCBS.GIBSCBS.GIBSMun.GRed = new GRed
                        {
                            PRedAliq = produto.REDALI_IBS,
                            PAliqEfet = pIBSMun,
                        };
                        detalheProduto.Imposto.IBSCBS.GIBSCBS.GIBSUF.GRed = new GRed
                        {
                            PRedAliq = produto.REDALI_IBS,
                            PAliqEfet = pIBSUF,
                        };
                        detalheProduto.Imposto.IBSCBS.GIBSCBS.GCBS.GRed = new GRed
                        {
                            PRedAliq = produto.REDALI_CBS,
                            PAliqEfet = pCBS,
                        };
                    }

                    //Imposto PIS COFINS
                    switch (produto.CSTPIS)
                    {
                        // The same CSTPIS values that were kept out of the totals are written as
                        // not taxed, with no base or value.
                        case "04":
                        case "05":
                        case "06":
                        case "07":
                        case "08":
                        case "09":
                            detalheProduto.Imposto.PIS.PISNT = new PISNT { CST = produto.CSTPIS };
                            detalheProduto.Imposto.COFINS.COFINSNT = new COFINSNT { CST = produto.CSTCOF };
                            break;
                        // CSTPIS 01 and 02 report base, rate and value, using the numbers computed
                        // above.
                        case "01":
                        case "02":
                            detalheProduto.Imposto.PIS.PISAliq = new PISAliq { CST = produto.CSTPIS, VBC = vBC_PISCOF, PPIS = produto.PPIS, VPIS = vPIS_PISCOF };
                            detalheProduto.Imposto.COFINS.COFINSAliq = new COFINSAliq { CST = produto.CSTCOF, VBC = vBC_COFINS, PCOFINS = produto.PCOF, VCOFINS = vCOFINS_COFINS };
                            break;
                        // Any other CSTPIS code, including an empty one, goes to the "other"
                        // groups with the same computed numbers.
                        default:
                            detalheProduto.Imposto.PIS.PISOutr = new PISOutr { CST = produto.CSTPIS, VBC = vBC_PISCOF, PPIS = produto.PPIS, VPIS = vPIS_PISCOF };
                            detalheProduto.Imposto.COFINS.COFINSOutr = new COFINSOutr { CST = produto.CSTCOF, VBC = vBC_COFINS, PCOFINS = produto.PCOF, VCOFINS = vCOFINS_COFINS };
                            break;
                    }

                    //Imposto ICMS
                    switch (cst)
                    {
                        // This switch matches only two-digit CSTs. Three-digit CSOSN codes fall
                        // through it and are handled by the next switch.
                        case "00":
                            detalheProduto.Imposto.ICMS.ICMS00 = new ICMS00
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS
                            };
                            break;
                        // For CST 02 only origin and CST are written.
                        case "02":
                            detalheProduto.Imposto.ICMS.ICMS02 = new ICMS02
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                            };
                            break;
                        // Only the own-ICMS part is filled for CST 10. No ST fields are set.
                        case "10":
                            detalheProduto.Imposto.ICMS.ICMS10 = new ICMS10
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS,
                            };
                            break;
                        // For CST 15 only origin and CST are written.
                        case "15":
                            detalheProduto.Imposto.ICMS.ICMS15 = new ICMS15()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                            };
                            break;
                        // Uses the reduced base computed earlier and reports the reduction
                        // percentage.
                        case "20":
                            detalheProduto.Imposto.ICMS.ICMS20 = new ICMS20()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS,
                                PRedBC = produto.REDUCAO,
                            };
                            break;
                        // For CST 30 only origin and CST are written.
                        case "30":
                            detalheProduto.Imposto.ICMS.ICMS30 = new ICMS30()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst
                            };
                            break;
                        // CST 40 and 41 share one group.
                        case "40":
                        case "41":
                            detalheProduto.Imposto.ICMS.ICMS40 = new ICMS40()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst
                            };
                            break;
                        // CST 51 reports the base and value computed earlier. Its CST is not in
                        // the ICMS set above, so those are zero.
                        case "51":
                            detalheProduto.Imposto.ICMS.ICMS51 = new ICMS51()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS,
                                PRedBC = produto.REDUCAO,
                            };
                            break;
                        // For CST 53 only origin and CST are written.
                        case "53":
                            detalheProduto.Imposto.ICMS.ICMS53 = new ICMS53()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst
                            };
                            break;
                        // For CST 60 only origin and CST are written.
                        case "60":
                            detalheProduto.Imposto.ICMS.ICMS60 = new ICMS60()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst
                            };
                            break;
                        // For CST 61 the item's QBCMONORET is passed as the quantity base.
                        case "61":
                            detalheProduto.Imposto.ICMS.ICMS61 = new ICMS61()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                QBCMonoRet = (decimal)produto.QBCMONORET
                            };
                            break;
                        // CST 70 is also outside the ICMS set, so its base and value come through
                        // as zero.
                        case "70":
                            detalheProduto.Imposto.ICMS.ICMS70 = new ICMS70()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS,
                                PRedBC = produto.REDUCAO,
                            };
                            break;
                        // CST 90 computes ICMS like 00, and also reports the reduction percentage.
                        case "90":
                            detalheProduto.Imposto.ICMS.ICMS90 = new ICMS90()
                            {
                                Orig = (OrigemMercadoria)origem,
                                CST = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                VBC = vBC_ICMS,
                                PRedBC = produto.REDUCAO,
                            };
                            break;
                    }

                    // Simples Nacional CSOSN codes. A code matched by neither switch leaves the
                    // item's ICMS empty.
                    switch (cst)
                    {
                        // CSOSN 101 gets its own group with origin and code only.
                        case "101":
                            detalheProduto.Imposto.ICMS.ICMSSN101 = new ICMSSN101
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst
                            };
                            break;
                        // 102, 103, 300 and 400 share a single group.
                        case "102":
                        case "103":
                        case "300":
                        case "400":
                            detalheProduto.Imposto.ICMS.ICMSSN102 = new ICMSSN102
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst
                            };
                            break;
                        // CSOSN 201 gets its own group with origin and code only.
                        case "201":
                            detalheProduto.Imposto.ICMS.ICMSSN201 = new ICMSSN201
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst
                            };
                            break;
                        // CSOSN 202 gets its own group with origin and code only.
                        case "202":
                            detalheProduto.Imposto.ICMS.ICMSSN202 = new ICMSSN202
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst
                            };
                            break;
                        // CSOSN 500 gets its own group with origin and code only.
                        case "500":
                            detalheProduto.Imposto.ICMS.ICMSSN500 = new ICMSSN500
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst
                            };
                            break;
                        // CSOSN 900 is not in the ICMS set above, so its rate is reported with
                        // zero value.
                        case "900":
                            detalheProduto.Imposto.ICMS.ICMSSN900 = new ICMSSN900
                            {
                                Orig = (OrigemMercadoria)origem,
                                CSOSN = cst,
                                ModBC = ModalidadeBaseCalculoICMS.ValorOperacao,
                                PICMS = produto.ALIICMS,
                                VICMS = vICMS_ICMS,
                                PRedBC = produto.REDUCAO,
                            };
                            break;

                    }

                    //Adiciona o item tratado à lista final
                    dets.Add(detalheProduto);
                }

            } while (novaIteracao);

            // The list from the last completed pass, whose totals now sit in the fields.
            return dets;
        }

        /// <summary>
        /// Turns the receipt's payments into DetPag entries and adds their values to pagTotal.
        /// Calling it again without a product pass in between would add the payments twice.
        /// </summary>
        public List<DetPag> CarregaPagamentos()
        {
            List<DetPag> detPags = new List<DetPag>();

            //Carrega padrão para venda avulsa
            if (pagamentos.Count == 0)
            {
                // A sale with no split payments is paid in full. The net value becomes both the
                // only payment and pagTotal.
                pagTotal += cupom.LIQUIDO;
                TSLC005 pagto = DBNfce.CMD_TSLC005.BuscaFSATPagamento(cupom.CODFORM);
                // An empty FSAT defaults to code "01". A non-empty one must be numeric, because it
                // is parsed into MeioPagamento.
                string formaPagto = pagto.FSAT == string.Empty ? "01" : pagto.FSAT;

                // NDIA1 equal to zero marks cash payment. Any other value marks deferred payment.
                var detPag = new DetPag
                {
                    IndPag = pagto.NDIA1 == 0 ? IndicadorPagamento.PagamentoAVista : IndicadorPagamento.PagamentoAPrazo,
                    TPag = (MeioPagamento)int.Parse(formaPagto),
                    VPag = cupom.LIQUIDO,
                };

                // Code 99 needs a text description, which comes from the payment form record.
                if (pagto.FSAT == "99")
                {
                    detPag.XPag = pagto.DESCRICAO;
                }

                detPags.Add(detPag);
            }
            else
            {
                //Pagamentos Parciais
                for (int i = 0; i < pagamentos.Count; i++)
                {
                    // Each split payment is looked up by its own CODIGO. The receipt's CODFORM is
                    // not used here.
                    TSLV010B pagMaster = pagamentos[i];
                    // pagTotal can exceed LIQUIDO. The difference becomes VTroco, e.g. 50.00 paid
                    // against 42.30 gives 7.70.
                    pagTotal += pagMaster.VALOR;
                    TSLC005 pagto = DBNfce.CMD_TSLC005.BuscaFSATPagamento(pagMaster.CODIGO);
                    // The same "01" default applies to each split payment.
                    string formaPagto = pagto.FSAT == string.Empty ? "01" : pagto.FSAT;

                    var detPag = new DetPag
                    {
                        IndPag = pagto.NDIA1 == 0 ? IndicadorPagamento.PagamentoAVista : IndicadorPagamento.PagamentoAPrazo,
                        TPag = (MeioPagamento)int.Parse(formaPagto),
                        VPag = pagMaster.VALOR,
                    };

                    if (pagto.FSAT == "99")
                    {
                        detPag.XPag = pagto.DESCRICAO;
                    }

                    detPags.Add(detPag);
                }
            }
            // Entries come out in the same order as the receipt's payments.
            return detPags;
        }
    }
}
