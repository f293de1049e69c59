using System.Net.Http;

namespace CalsaBex.Application.Services;
