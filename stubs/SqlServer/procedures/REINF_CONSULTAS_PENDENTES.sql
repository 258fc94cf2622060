-- Part of the SQL Server stand-in: the Reinf batches to query.
-- PARAMETERS:
SELECT ID, LOTE AS Lote, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Certificado, Inscricao_Federal_Certificado
FROM REINF_CONTEUDO
WHERE CONSULTA_PENDENTE = 'S'
ORDER BY ID;
