// Stand-in for the BELBEVIO back end: starts the API stand-in (Server.Create) on the --urls address.
ApiServer.Server.Create(args).Run();
