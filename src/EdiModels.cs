/*
 * Entity Framework entities for EDI configurations and their child rows: FTP settings, imported
 * files with their per-row contents, and pending exports with their contents. Column attributes
 * map each property to its column. Constructors start each child collection as an empty HashSet,
 * so a newly created entity can have children added without null checks. Navigation properties are
 * virtual, which lets Entity Framework create lazy-loading proxies for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvteBex
{
    /// <summary>
    /// Root configuration row. The job manager reads all rows of this type and keys one Quartz job
    /// on each Nome.
    /// </summary>
    public class EdiConfigurations
    {
        /// <summary>
        /// Starts every child collection empty so new instances never expose null collections.
        /// </summary>
        public EdiConfigurations()
        {
            this.EDI_CONFIGURACOES_IMPORTACOES_ARQUIVOS = new HashSet<EdiConfigurationsImportsFiles>();
            this.EDI_CONFIGURACOES_FTP = new HashSet<EdiConfigurationsFTP>();
            this.EDI_CONFIGURACOES_EXPORTACOES_PENDENTES = new HashSet<EdiConfigurationsExportsPendings>();
        }

        /// <summary>
        /// The primary key column is EDI_CONFIGURACAO, the same column name the child tables use
        /// for their link back.
        /// </summary>
        [Key]
        [Column("EDI_CONFIGURACAO")]
        public int Id { get; set; }

        [Column("FORMULARIO_ORIGEM")]
        public Nullable<decimal> FormularioOrigem { get; set; }

        [Column("TAB_MASTER_ORIGEM")]
        public Nullable<decimal> TabMasterOrigem { get; set; }

        [Column("REG_MASTER_ORIGEM")]
        public Nullable<decimal> RegMasterOrigem { get; set; }

        [Column("REG_LOG_INCLUSAO")]
        public Nullable<decimal> RegLogInclusao { get; set; }

        [Column("USUARIO_LOGADO")]
        public Nullable<decimal> UsuarioLogado { get; set; }

        [Column("DATA_HORA")]
        public Nullable<System.DateTime> DataHora { get; set; }

        /// <summary>
        /// Unlike most numeric columns here, this one is a non-nullable decimal, so a row must
        /// supply a value for it to load.
        /// </summary>
        [Column("TIPO_SAIDA")]
        public decimal TipoSaida { get; set; }

        [Column("FLUXO")]
        public string Fluxo { get; set; }

        [Column("PROCEDURE_EXECUCAO_INICIO")]
        public string ProcedureExecucaoInicio { get; set; }

        [Column("PROCEDURE_EXECUCAO_FINAL")]
        public string ProcedureExecucaoFinal { get; set; }

        [Column("PROCEDURE_PROCESSAMENTO_EDI_IMPORTACAO")]
        public string ProcedureProcessamentoEdiImportacao { get; set; }

        [Column("EDI_SELNEREL")]
        public string EdiSelnerel { get; set; }

        [Column("EDI_SELNEREL_MASTER")]
        public string EdiSelnerelMaster { get; set; }

        [Column("EDI_SELNEREL_ROTINA")]
        public string EdiSelnerelRotina { get; set; }

        /// <summary>
        /// Used as the Quartz job name, so its value decides which job belongs to this
        /// configuration.
        /// </summary>
        [Column("NOME")]
        public string Nome { get; set; }

        [Column("INTEGRACAO_TIPO")]
        public Nullable<decimal> IntegracaoTipo { get; set; }

        [Column("IMPORTA_LINHA_UNICA")]
        public string ImportaLinhaUnica { get; set; }

        /// <summary>
        /// Child rows for imported files, linked through their EDI_CONFIGURACAO column.
        /// </summary>
        public virtual ICollection<EdiConfigurationsImportsFiles> EDI_CONFIGURACOES_IMPORTACOES_ARQUIVOS { get; set; }
        public virtual ICollection<EdiConfigurationsFTP> EDI_CONFIGURACOES_FTP { get; set; }
        public virtual ICollection<EdiConfigurationsExportsPendings> EDI_CONFIGURACOES_EXPORTACOES_PENDENTES { get; set; }
    }

    /// <summary>
    /// One content row attached to a pending export.
    /// </summary>
    public class EdiConfigurationsExportsPendingContent
    {
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// Nullable decimal link to the pending export, whose own Id is an int, so content rows may
        /// exist without a parent.
        /// </summary>
        [Column("EDI_CONFIGURACAO_EXPORTACOE_PENDENTE")]
        public Nullable<decimal> EdiConfiguracaoExportacoesPendente { get; set; }

        [Column("CONTEUDO")]
        public string Conteudo { get; set; }

        /// <summary>
        /// Virtual so Entity Framework can load the parent export when it is first accessed.
        /// </summary>
        public virtual EdiConfigurationsExportsPendings EDI_CONFIGURACOES_EXPORTACOES_PENDENTES { get; set; }
    }

    /// <summary>
    /// A pending export queued for a configuration, carrying target file names, SQL text to run
    /// before and after, and processing status.
    /// </summary>
    public class EdiConfigurationsExportsPendings
    {
        /// <summary>
        /// Starts the content collection empty for new instances.
        /// </summary>
        public EdiConfigurationsExportsPendings()
        {
            this.EDI_CONFIGURACOES_EXPORTACOES_PENDENTES_CONTEUDOS = new HashSet<EdiConfigurationsExportsPendingContent>();
        }
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        [Column("FORMULARIO_ORIGEM")]
        public Nullable<decimal> FormularioOrigem { get; set; }

        [Column("TAB_MASTER_ORIGEM")]
        public Nullable<decimal> TabMasterOrigem { get; set; }

        [Column("REG_MASTER_ORIGEM")]
        public Nullable<decimal> RegMasterOrigem { get; set; }

        [Column("REG_LOG_INCLUSAO")]
        public Nullable<decimal> RegLogInclusao { get; set; }

        [Column("NOME_ARQUIVO")]
        public string NomeArquivo { get; set; }

        [Column("NOME_ARQUIVO_ZIP")]
        public string NomeArquivoZip { get; set; }

        /// <summary>
        /// Holds SQL text as stored; nothing in these types runs it.
        /// </summary>
        [Column("TSQL_ANTES")]
        public string TSqlAntes { get; set; }

        [Column("TSQL_DEPOIS")]
        public string TSqlDepois { get; set; }

        [Column("STATUS")]
        public Nullable<decimal> Status { get; set; }

        /// <summary>
        /// Non-nullable, so every pending export row must have an insertion date.
        /// </summary>
        [Column("DATA_INCLUSAO")]
        public System.DateTime DataInclusao { get; set; }

        [Column("DATA_ULTIMO_PROCESSAMENTO")]
        public Nullable<System.DateTime> DataUltimoProcessamento { get; set; }

        [Column("ERRO")]
        public string Erro { get; set; }

        /// <summary>
        /// Link to the parent configuration, typed as a nullable decimal although
        /// EdiConfigurations.Id is an int.
        /// </summary>
        [Column("EDI_CONFIGURACAO")]
        public Nullable<decimal> EdiConfiguracao { get; set; }

        [Column("PROCESSADO")]
        public string Processado { get; set; }

        [Column("REGISTRO_CONTROLE")]
        public Nullable<decimal> RegistroControle { get; set; }

        [Column("REGISTRO_CONTROLE_II")]
        public Nullable<decimal> RegistroControleII { get; set; }

        [Column("ORIGEM")]
        public string Origem { get; set; }

        public virtual EdiConfigurations EDI_CONFIGURACOES { get; set; }
        public virtual ICollection<EdiConfigurationsExportsPendingContent> EDI_CONFIGURACOES_EXPORTACOES_PENDENTES_CONTEUDOS { get; set; }
    }

    /// <summary>
    /// FTP and URL transfer settings belonging to one configuration.
    /// </summary>
    public class EdiConfigurationsFTP
    {
        [Key]
        [Column("EDI_CONFIGURACAO_FTP")]
        public int Id { get; set; }

        [Column("FORMULARIO_ORIGEM")]
        public Nullable<decimal> FormularioOrigem { get; set; }

        [Column("TAB_MASTER_ORIGEM")]
        public Nullable<decimal> TabMasterOrigem { get; set; }

        [Column("REG_MASTER_ORIGEM")]
        public Nullable<decimal> RegMasterOrigem { get; set; }

        [Column("REG_LOG_INCLUSAO")]
        public Nullable<decimal> RegLogInclusao { get; set; }

        /// <summary>
        /// Non-nullable int link, the same type as EdiConfigurations.Id, so every FTP row belongs
        /// to a configuration.
        /// </summary>
        [Column("EDI_CONFIGURACAO")]
        public int EdiConfiguracao { get; set; }

        /// <summary>
        /// The property name is lower-case, unlike its neighbours; the Column attribute still maps
        /// it to USUARIO.
        /// </summary>
        [Column("USUARIO")]
        public string usuario { get; set; }

        [Column("SENHA")]
        public string Senha { get; set; }

        [Column("ACESSO_ANONIMO")]
        public string AcessoAnonimo { get; set; }

        [Column("PASTA_RAIZ")]
        public string PastaRaiz { get; set; }

        [Column("FILTRO_ARQUIVOS")]
        public string FiltroArquivos { get; set; }

        [Column("NOME_ARQUIVO")]
        public string NomeArquivo { get; set; }

        [Column("EXTENSAO_ARQUIVO")]
        public string ExtensaoArquivo { get; set; }

        [Column("PASTA_DESTINO")]
        public string PastaDestino { get; set; }

        [Column("URL")]
        public string Url { get; set; }

        [Column("METODO")]
        public string Metodo { get; set; }

        /// <summary>
        /// Port held as a non-nullable decimal, so the row must supply one.
        /// </summary>
        [Column("FTP_PORTA")]
        public decimal FtpPorta { get; set; }

        [Column("FTP_ARQUIVO_TIPO")]
        public string FtpArquivoTipo { get; set; }

        [Column("ENTIDADE")]
        public Nullable<decimal> Entidade { get; set; }

        [Column("HORA_PEDIDO_AUTOMATICO")]
        public string HoraPedidoAutomatico { get; set; }

        public virtual EdiConfigurations EDI_CONFIGURACOES { get; set; }
    }

    /// <summary>
    /// A file imported for a configuration, with processing start and end times, status and package
    /// identifiers.
    /// </summary>
    public class EdiConfigurationsImportsFiles
    {
        /// <summary>
        /// Starts the content collection empty for new instances.
        /// </summary>
        public EdiConfigurationsImportsFiles()
        {
            this.EDI_CONFIGURACOES_IMPORTACOES_ARQUIVOS_CONTEUDO = new HashSet<EdiConfigurationsImportsFilesContent>();
        }

        [Key]
        [Column("ID")]
        public long Id { get; set; }

        /// <summary>
        /// Non-nullable decimal link to the configuration.
        /// </summary>
        [Column("EDI_CONFIGURACAO")]
        public decimal EdiConfiguracao { get; set; }

        [Column("CAMINHO_ARQUIVO")]
        public string CaminhoArquivo { get; set; }

        [Column("DATA_INCLUSAO")]
        public System.DateTime DataInclusao { get; set; }

        [Column("DATA_PROCESSAMENTO_INICIO")]
        public Nullable<System.DateTime> DataProcessamentoInicio { get; set; }

        [Column("DATA_PROCESSAMENTO_TERMINO")]
        public Nullable<System.DateTime> DataProcessamentoTermino { get; set; }

        [Column("STATUS")]
        public decimal Status { get; set; }

        [Column("PACKAGE_NAME")]
        public string PackageName { get; set; }

        /// <summary>
        /// The three Guid columns are non-nullable, so each row loads with a value, at least
        /// Guid.Empty.
        /// </summary>
        [Column("PACKAGE_ID")]
        public Guid PackageId { get; set; }

        [Column("EXECUTION_GUID")]
        public Guid ExecutionGuid { get; set; }

        [Column("GUID")]
        public Guid Guid { get; set; }

        [Column("MENSAGEM_PROCESSAMENTO")]
        public string MensagemProcessamento { get; set; }

        public virtual EdiConfigurations EDI_CONFIGURACOES { get; set; }
        public virtual ICollection<EdiConfigurationsImportsFilesContent> EDI_CONFIGURACOES_IMPORTACOES_ARQUIVOS_CONTEUDO { get; set; }
    }

    /// <summary>
    /// Content rows of an imported file, each holding one string in CONTEUDO_LINHA.
    /// </summary>
    public class EdiConfigurationsImportsFilesContent
    {
        [Key]
        [Column("ID")]
        public long Id { get; set; }

        /// <summary>
        /// Long link to EdiConfigurationsImportsFiles.Id, matching its key type.
        /// </summary>
        [Column("ID_ARQUIVO")]
        public long IdArquivo { get; set; }

        [Column("CONTEUDO_LINHA")]
        public string ConteudoLinha { get; set; }

        [Column("DATA_INCLUSAO")]
        public System.DateTime DataInclusao { get; set; }

        [Column("GUID")]
        public Guid Guid { get; set; }

        public virtual EdiConfigurationsImportsFiles EDI_CONFIGURACOES_IMPORTACOES_ARQUIVOS { get; set; }
    }
}
