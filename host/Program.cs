// Starts the web host with PCodeWebModule as its root module and passes on the command-line
// arguments.
await CalsaBex.Web.Hosting.CalsaBexWebHostBootstrap.RunAsync<CalsaBex.Web.PCodeWebModule>(args);
