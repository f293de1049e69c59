using System.Net.Http;
using System.Net.Sockets;

namespace CalsaBex.Application.Services;
