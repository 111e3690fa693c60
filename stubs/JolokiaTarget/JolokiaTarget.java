// Stand-in for a JVM running the Jolokia JVM agent (Debian's libjolokia-core-java has the core jar only, no agent): an
// HTTP endpoint at http://<host>:<port>/jolokia/ that answers Jolokia requests (GET and POST) about this JVM's own MBeans.
// Run:  java -cp /usr/share/java/jolokia-core.jar JolokiaTarget.java <port> [bind address, default 127.0.0.1]
// With JOLOKIA_USER and JOLOKIA_PASSWORD set in the environment, requests need that HTTP basic authentication.
import com.sun.net.httpserver.BasicAuthenticator;
import com.sun.net.httpserver.HttpContext;
import com.sun.net.httpserver.HttpExchange;
import com.sun.net.httpserver.HttpServer;
import java.io.OutputStream;
import java.net.InetSocketAddress;
import java.net.URLDecoder;
import java.nio.charset.StandardCharsets;
import java.util.HashMap;
import java.util.Map;
import org.jolokia.backend.BackendManager;
import org.jolokia.config.ConfigKey;
import org.jolokia.config.Configuration;
import org.jolokia.http.HttpRequestHandler;
import org.jolokia.util.LogHandler;
import org.jolokia.util.QuietLogHandler;
import org.json.simple.JSONAware;

@SuppressWarnings("deprecation") // org.json.simple.JSONAware, the type Jolokia 1.x answers with
public class JolokiaTarget {
    public static void main(String[] args) throws Exception {
        int port = Integer.parseInt(args[0]);
        String host = args.length > 1 ? args[1] : "127.0.0.1";
        Configuration config = new Configuration(ConfigKey.AGENT_ID, "jolokia-target-" + port);
        LogHandler log = new QuietLogHandler();
        HttpRequestHandler handler = new HttpRequestHandler(config, new BackendManager(config, log), log);

        HttpServer server = HttpServer.create(new InetSocketAddress(host, port), 0);
        HttpContext context = server.createContext("/jolokia", exchange -> answer(handler, exchange));
        String user = System.getenv("JOLOKIA_USER");
        String password = System.getenv("JOLOKIA_PASSWORD");
        if (user != null && password != null) {
            context.setAuthenticator(new BasicAuthenticator("jolokia") {
                public boolean checkCredentials(String u, String p) { return user.equals(u) && password.equals(p); }
            });
        }
        server.start();
        System.out.println("Jolokia target at http://" + host + ":" + port + "/jolokia/ pid=" + ProcessHandle.current().pid());
    }

    private static void answer(HttpRequestHandler handler, HttpExchange exchange) {
        try (exchange) {
            JSONAware json;
            try {
                String uri = exchange.getRequestURI().toString();
                Map<String, String[]> params = queryParameters(exchange.getRequestURI().getRawQuery());
                if ("POST".equalsIgnoreCase(exchange.getRequestMethod())) {
                    json = handler.handlePostRequest(uri, exchange.getRequestBody(), "UTF-8", params);
                } else {
                    String pathInfo = exchange.getRequestURI().getPath().substring(exchange.getHttpContext().getPath().length());
                    json = handler.handleGetRequest(uri, pathInfo, params);
                }
            } catch (Throwable t) {
                json = handler.handleThrowable(t);
            }
            byte[] body = json.toJSONString().getBytes(StandardCharsets.UTF_8);
            exchange.getResponseHeaders().set("Content-Type", "application/json; charset=utf-8");
            exchange.sendResponseHeaders(200, body.length);
            try (OutputStream out = exchange.getResponseBody()) {
                out.write(body);
            }
        } catch (Exception e) {
            System.err.println("Jolokia target: " + e);
        }
    }

    private static Map<String, String[]> queryParameters(String rawQuery) {
        Map<String, String[]> params = new HashMap<>();
        if (rawQuery != null) {
            for (String pair : rawQuery.split("&")) {
                String[] kv = pair.split("=", 2);
                params.put(URLDecoder.decode(kv[0], StandardCharsets.UTF_8),
                           new String[] { kv.length > 1 ? URLDecoder.decode(kv[1], StandardCharsets.UTF_8) : "" });
            }
        }
        return params;
    }
}
