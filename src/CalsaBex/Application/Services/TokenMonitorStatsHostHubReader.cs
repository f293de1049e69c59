using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace CalsaBex.Application.Services;
