using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using TallaTia.Libs.Providers;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;
