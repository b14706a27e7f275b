// The folder interfaces and the hidden-string table are named without a using in the files that use them.
global using AccesserFactories;
global using MappingFactories;
global using ProviderAccess;
global using Vq0m7alQmeWkmPlUtpi;
