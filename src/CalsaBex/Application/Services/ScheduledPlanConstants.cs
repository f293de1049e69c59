using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;
