/*
 * Entity Framework mapping for ROBOS_ETIQUETAS. IntelipostController inserts one row per label,
 * holding the downloaded PDF bytes, the file name and the target printer, with Impressa set to N.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvteBex
{
    [Table("ROBOS_ETIQUETAS")]
    class RobosEtiquetasIntelipost
    {
        /// <summary>
        /// The key is mapped to column REGISTRO. IntelipostController leaves it unset when
        /// inserting.
        /// </summary>
        [Key]
        [Column("REGISTRO")]
        public int Id { get; set; }

        [Column("IMPRESSA")]
        [StringLength(1)]
        public string Impressa { get; set; }

        [Column("IMPRESSORA")]
        [StringLength(100)]
        public string Impressora { get; set; }

        [Column("RELATORIO")]
        [StringLength(100)]
        public string Relatorio { get; set; }

        [Column("TERMINAL")]
        public int Terminal { get; set; }

        /// <summary>
        /// Holds the whole downloaded PDF in memory before the row is saved.
        /// </summary>
        [Column("CONTEUDO_ARQUIVO")]
        public byte[] ConteudoArquivo { get; set; }

        [Column("NOME_ARQUIVO")]
        public string NomeArquivo { get; set; }
    }

}
