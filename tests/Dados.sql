-- Data of the tests (T-SQL), run through the SQL Server stand-in after the schema script.
INSERT INTO ZTABELAS (NOME, DESCRICAO, DATA_CRIACAO, CONTROLA_LOG) VALUES ('ZSISTEMA', 'Configuração', '05/03/2026', 0)
GO
