// The product models and the texture cache are read all over the app by their plain names, from
// namespaces that do not import theirs.
global using QuavoLio.Products;
global using TextureManager = Common.Manager.TextureManager;
global using Metadata = RestIntegration.Metadata;
