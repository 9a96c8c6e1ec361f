CREATE TABLE Registro (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Nombre nvarchar(100),
    Apellido nvarchar(100),
    Ciudad nvarchar(100),
    Genero nvarchar(20),
    Usuario nvarchar(100),
    Contraseña nvarchar(200),
    Correo nvarchar(100),
    Telefono nvarchar(20)
);

CREATE TABLE CiudadRegistro (
    Ciudad nvarchar(100)
);

CREATE TABLE Galeria (
    id_imagen int IDENTITY(1,1) PRIMARY KEY,
    id_registro int,
    imagen nvarchar(max)
);

INSERT INTO CiudadRegistro (Ciudad) VALUES ('Barcelona'), ('Bilbao'), ('Madrid'), ('Sevilla'), ('Valencia'), ('Zaragoza');
