// Stand-in for a GLPI server, written for this library's tests and example: not GLPI.
GlpiStub.GlpiStubApp.Build(args).Run();
