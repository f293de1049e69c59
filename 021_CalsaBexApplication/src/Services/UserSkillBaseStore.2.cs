using System.Security.Cryptography;
using System.Text.Json;

namespace CalsaBex.Application.Services;
