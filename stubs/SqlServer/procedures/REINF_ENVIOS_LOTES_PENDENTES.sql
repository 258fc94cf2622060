-- Part of the SQL Server stand-in: the Reinf events still to send.
-- PARAMETERS:
SELECT ID, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Inscricao_Federal_Certificado, Certificado, TX2
FROM REINF_CONTEUDO
WHERE LOTE IS NULL AND MENSAGEM_ERRO IS NULL
ORDER BY ID;
