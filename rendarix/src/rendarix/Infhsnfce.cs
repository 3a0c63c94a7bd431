namespace rendarix
{
    /// <summary>
    /// Declared without an access modifier, so it is internal. Only this assembly can implement or
    /// call it, and its members are implicitly public.
    /// </summary>
    interface Infhsnfce
    {
        #region Envio de NFCe por DLL e Retono do Fisco

        /// <summary>
        /// modo_T_tela_I_impressora takes the same "T"/"I" letters as the "TipoVisualizacao(T/I)"
        /// registry value. In LocalReportExtensions only "I" sends pages to the printer.
        /// CaminhoPathPrincipal is the base folder, read elsewhere from the "PathPrincipal"
        /// registry value.
        /// </summary>
        string EnvioRetornoDadosVendaSAT(string CaminhoPathPrincipal, string arqXml, string modo_T_tela_I_impressora);

        /// <summary>
        /// Cancellation also needs chNFCe, the access key of the receipt being cancelled, on top of
        /// the arguments used for a sale.
        /// </summary>
        string EnvioRetornoDadosCancelamentoSAT(string CaminhoPathPrincipal, string arqXml, string chNFCe, string modo_T_tela_I_impressora);

        /// <summary>
        /// infoAdic and obs are passed by ref, so an implementation may replace the caller's
        /// arrays, not only change their elements. emit_C_cancel_E_emissao uses its letters as its
        /// name spells out. Impressora is a printer name, and ImprimeDireto throws unless it
        /// matches an installed printer.
        /// </summary>
        bool ImprimeDanfe(string pathXML, string pathXMLCancel, ref string[] infoAdic, ref string[] obs, string emit_C_cancel_E_emissao, string modo_T_tela_I_impressora, bool CriarPDF, string Impressora);

        #endregion

        #region Métodos da SAT

        /// <summary>
        /// Método consultarSAT() - SAT Sefaz
        /// </summary>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|NNNNNN|CCCCCCCCCCCC|TTTTTT|RRRRRRR|XXXX|YYYYYY|ZZZZZZ|10203567899504|00000000|00000000|000000
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|00000000|00000000|000000|MENSAGEM|INFORMAÇÃO TÉCNICA"; 
        /// </returns>
        string cfeConsultarSAT();

        /// <summary>
        /// Método TesteFimAFimEnviarVenda()
        /// Esse Método promove o envio do teste fim a fim da NFCe diretammente da DLL da SAT.
        /// </summary>
        /// <param name="dadosVenda">string com os dados da venda, layout descrito no item 2.4.15 SAT</param>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|ArquivoCFe-base64|RRRRRRR|XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504mensagem|InformacoesTecnicas
        /// </returns>
        bool cfeTesteFimAFimSAT(string dadosVenda);

        /// <summary>
        /// Método cfeDesbloquearSAT() - SAT Sefaz
        /// </summary>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|NNNNNN|CCCCCCCCCCCC|TTTTTT|10203567899504|NovoEstado
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|MENSAGEM|INFORMAÇÃO TÉCNICA

        /// </returns>
        bool cfeDesbloquearSAT();

        /// <summary>
        /// Método ConsultarNumeroSessao() - SAT Sefaz
        /// </summary>
        /// <param name="sessao">Sessão usada na assinatura do método</param>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|NNNNNN|CCCCCCCCCCCC|TTTTTT|10203567899504|ParamConfPortaSEFAZ,ConteúdodoArquivoCFeCanc|ParamConfPortaSEFAZ,ConteúdodoArquivoCFeCanc
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|MENSAGEM|INFORMAÇÃO TÉCNICA
        /// </returns>
        void cfeConsultarNumeroSessao(int sessao);

        /// <summary>
        /// Método cfeVerificaStatusOperacionalSAT() - SAT Sefaz
        /// </summary>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|NNNNNN|CCCCCCCCCCCC|TTTTTT|10203567899504|2000000000000000000000000000000000000000000000000000|rrrrrrr|XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|MENSAGEM|INFORMAÇÃO TÉCNICA
        /// </returns>
        string cfeVerificaStatusOperacionalSAT();

        /// <summary>
        /// Faz a extração dos logs do equipamento SAT
        /// </summary>
        /// <returns>
        /// Em caso de sucesso retorna: SessaoSAT|EEEEE|NNNNNN|CCCCCCCCCCCC|TTTTTT|10203567899504|ArqLog_base64|N|NN|NNN.log|CCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCC
        /// Em caso de insucesso retorna: SessaoSAT|EEEEE|CCCCCCCCCCCC|TTTTTT|10203567899504|MENSAGEM|INFORMAÇÃO TÉCNICA
        /// </returns>
        bool cfeExtrairLogs();

        #endregion

        #region Métodos NFCe
        /// <summary>
        /// Método validarXML()
        /// </summary>
        /// <param name="pathXML">caminho do arquivo Xml da NFCe</param>
        /// <returns></returns>
        string ValidarArquivoXML(string pathXML);

        #endregion

        #region E-mail
        /// <summary>
        /// Método para envio de arquivo de NFCe por e-mail ao Consumidor
        /// </summary>
        /// <param name="emailDest">E-mail de destino</param>
        /// <param name="assunto">Assunto do e-mail</param>
        /// <param name="msg">Mensagem que será exibida no corpo do e-mail</param>
        /// <param name="pathFile">Caminho do anexo</param>
        /// <returns></returns>
        bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile);

        #endregion

        #region cfeAtualizarSoftwareSAT

        /// <summary>
        ///•	Atualiza o software básico do SAT;
        /// •	Após atualização, em caso de sucesso, o SAT será reinicializado de modo automático
        ///•	Necessário informar a Origem das bibliotecas que será atualizada (c:\SAT\Novos);
        ///•	O software  do equipamento SAT será atualizado somente quando diferente da versão atual;
        /// •	A atualização pode demandar até 1 minuto para término do processo;
        /// •	Após atualização com sucesso, o SAT reinicializa nativamente;
        ///Nota: Este método é somente para funcionamento com DLL
        ///Nota2: Caso a versão do equipamento SAT esteja correta este método não faz nada!
        /// </summary>
        /// <returns>Booleano indicando sucesso ou não da operação</returns>
        bool cfeAtualizarSoftwareSAT();

        #endregion
    }
}
