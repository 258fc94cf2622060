-- Part of the SQL Server stand-in: the eSocial batches to query.
-- PARAMETERS:
SELECT ID, LOTE AS Lote, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Certificado, Inscricao_Federal_Certificado
FROM ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO
WHERE CONSULTA_PENDENTE = 'S'
ORDER BY ID;
